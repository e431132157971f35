/*
 * Holds the activities, folders and untyped timestamp of one day-view load. Each is stored as
 * passed, so a lazy Activities sequence runs again on every enumeration.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public IEnumerable<Activity> Activities { get; }

        public Folder[] Folders { get; }

        public object Timestamp { get; }
    }
}
