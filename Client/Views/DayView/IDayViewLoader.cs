using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views.DayView
{
    /// <summary>
    /// Loads the activities the day view shows; onLoadComplete gets each result, or the error.
    /// </summary>
    public interface IDayViewLoader
    {
        void BeginLoad(
            Dictionary<Timeline, object?> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult?>, Exception?> onLoadComplete);
    }
}
