/*
 * Defines a timeline type whose settings are all kept in the inherited Properties store instead of
 * in fields of its own. Each property reads through GetPropertyValueOrDefault and writes back
 * under a key equal to its own name. That key must match in the getter and the setter, or written
 * values are never read back.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using System;
using static ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarLoaderPluginConstants;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {

            public int Color {
            get => this.GetPropertyValueOrDefault<int>("Color");
            set { Properties["Color"] = value; }
        }

        public string AccessToken {
            get => this.GetPropertyValueOrDefault<string>("AccessToken");
            set { Properties["AccessToken"] = value; }
        }
        public int[] SerializedTokenCache
        {
            get => this.GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
            set { Properties["SerializedTokenCache"] = value; }
        }
        /// <summary>
        /// The time is kept as a string, so callers parse and format it themselves, and nothing
        /// here checks its form.
        /// </summary>
        public string ValidUntilUtc {
            get => this.GetPropertyValueOrDefault<string>("ValidUntilUtc");
            set { Properties["ValidUntilUtc"] = value; }
        }

        public string SerializedTokenCacheFormat {
            get => this.GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            set { Properties["SerializedTokenCacheFormat"] = value; }
        }

        public string ExchangeCalendarId
        {
            get => this.GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set { Properties["ExchangeCalendarId"] = value; }
        }

        /// <summary>
        /// Passes every argument unchanged to the base and adds no state, since all settings live
        /// in Properties.
        /// </summary>
        public ExchangeCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {            
        }
    }
}
