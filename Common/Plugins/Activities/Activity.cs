using System;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Activities
{
    /// <summary>
    /// One entry of a timeline, from its start to its end local time, in a group.
    /// </summary>
    public class Activity
    {
        public Timeline Timeline { get; set; }

        public string DisplayName { get; set; }

        public DateTime StartLocalTime { get; set; }

        public DateTime EndLocalTime { get; set; }

        public Group Group { get; set; }
    }
}
