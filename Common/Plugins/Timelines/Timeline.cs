using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Client;

namespace Finkit.ManicTime.Plugins.Timelines
{
    /// <summary>
    /// A timeline of the client. A plug-in's timeline keeps its own values in Properties, a
    /// concurrent dictionary, so they are saved with the timeline.
    /// </summary>
    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; }

        public string GenericTypeName { get; }

        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Falls back to the default name that the timeline's type gives.
        /// </summary>
        public string DisplayName
        {
            get => _displayName ?? _getDefaultDisplayName?.Invoke(this);
            set => _displayName = value;
        }

        public TimeSpan UpdateInterval { get; set; }

        public string SourceTypeName { get; set; }

        public string SourceAddress { get; set; }
    }
}
