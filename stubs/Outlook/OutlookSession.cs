// Stands in for Outlook, the host program whose calendars the Outlook calendar plug-in reads: the
// calendar folders of the signed-in profile, as whoever uses this stand-in puts them in.
using System.Collections.Generic;

namespace Outlook
{
    public static class OutlookSession
    {
        public static List<CalendarFolder> CalendarFolders { get; } = new List<CalendarFolder>();
    }
}
