using System;
using System.Collections.Concurrent;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Client;

namespace CyveTor.Client.Timelines
{
    /// <summary>
    /// Creates timelines of the classes that plug-ins register by type name. A timeline class has
    /// the constructor of Timeline: (TimelineType, typeName, genericTypeName, getDefaultDisplayName).
    /// </summary>
    public class TimelineFactory : ITimelineFactory
    {
        private readonly ConcurrentDictionary<string, Type> _timelineClasses = new ConcurrentDictionary<string, Type>();

        public void Register<TTimeline>(string typeName) where TTimeline : Timeline
        {
            _timelineClasses[typeName] = typeof(TTimeline);
        }

        public Timeline Create(string typeName, string genericTypeName)
        {
            if (!_timelineClasses.TryGetValue(typeName, out var timelineClass))
                throw new ArgumentException("No timeline class is registered for type " + typeName + ".", nameof(typeName));

            return (Timeline)Activator.CreateInstance(timelineClass, new TimelineType(typeName), typeName, genericTypeName, null);
        }
    }
}
