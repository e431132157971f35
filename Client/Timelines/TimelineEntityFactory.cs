/*
 * Creates an empty entity of the requested type and, when it is an Activity or a Group, sets its
 * Timeline to the given timeline; any other type comes back unchanged.
 */
using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace CyveTor.Client.Timelines
{
    /// <summary>
    /// Creates a new, empty entity that belongs to the timeline.
    /// </summary>
    public class TimelineEntityFactory : ITimelineEntityFactory
    {
        public T Create<T>(Timeline timeline) where T : class
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor and throws
            // MissingMethodException when T has none.
            var entity = Activator.CreateInstance<T>();
            switch (entity)
            {
                case Activity activity:
                    activity.Timeline = timeline;
                    break;
                case Group group:
                    group.Timeline = timeline;
                    break;
            }

            return entity;
        }
    }
}
