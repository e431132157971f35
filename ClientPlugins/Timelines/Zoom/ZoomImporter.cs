using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.Zoom
{
    public static class ZoomImporter
    {
        /// <summary>
        /// Each meeting that starts in [from, to) becomes an activity with its topic and local
        /// start and end, in one group per topic. The list is complete before it is returned, so
        /// a failed request throws here, with the credentials of this call.
        /// </summary>
        public static List<Activity> GetEvents(
            ZoomTimeline timeline,
            Func<Group> getGroup,
            Func<Activity> getActivity,
            DateTime from,
            DateTime to,
            ZoomService zoomService,
            TimeSpan dayStartShift)
        {
            var groups = new Dictionary<string, Group>();
            var activities = new List<Activity>();
            foreach (var meeting in zoomService.GetMeetings(from, to))
            {
                var start = meeting.StartTime.LocalDateTime;
                if (start < from || start >= to)
                    continue;

                var topic = meeting.Topic ?? "";
                if (!groups.TryGetValue(topic, out var group))
                {
                    group = getGroup();
                    group.DisplayName = topic;
                    groups.Add(topic, group);
                }

                var activity = getActivity();
                activity.DisplayName = topic;
                activity.StartLocalTime = start;
                activity.EndLocalTime = meeting.EndTime.LocalDateTime;
                activity.Group = group;
                activities.Add(activity);
            }

            return activities;
        }
    }
}
