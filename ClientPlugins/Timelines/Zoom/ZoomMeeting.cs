using System;
using System.Text.Json.Serialization;

namespace ClientPlugins.Timelines.Zoom
{
    /// <summary>
    /// One meeting of the meetings report of Zoom's API; its times are in UTC.
    /// </summary>
    public class ZoomMeeting
    {
        [JsonPropertyName("topic")]
        public string Topic { get; set; }

        [JsonPropertyName("start_time")]
        public DateTimeOffset StartTime { get; set; }

        [JsonPropertyName("end_time")]
        public DateTimeOffset EndTime { get; set; }
    }
}
