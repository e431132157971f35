// Stands in for a calendar folder of Outlook: its id, its name and its appointments.
using System.Collections.Generic;

namespace Outlook
{
    public class CalendarFolder
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<Appointment> Appointments { get; } = new List<Appointment>();
    }
}
