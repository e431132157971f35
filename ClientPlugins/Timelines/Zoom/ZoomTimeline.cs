using System;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Client;

namespace ClientPlugins.Timelines.Zoom
{
    /// <summary>
    /// A timeline of Zoom meetings; its access token is kept in Properties, so it is saved with
    /// the timeline.
    /// </summary>
    public class ZoomTimeline : Timeline
    {
        public string AccessToken
        {
            get => this.GetPropertyValueOrDefault<string>("AccessToken");
            set { Properties["AccessToken"] = value; }
        }

        public ZoomTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
