using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>
    /// Gives a timeline's activities of the days from startDate to endDate (day numbers) that a
    /// search asks for.
    /// </summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}
