// Stands in for an appointment in an Outlook calendar folder: subject, local start and end, the
// all-day flag (an all-day appointment runs from midnight to midnight) and its categories.
using System;
using System.Collections.Generic;

namespace Outlook
{
    public class Appointment
    {
        public string Subject { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool AllDayEvent { get; set; }

        public List<string> Categories { get; } = new List<string>();
    }
}
