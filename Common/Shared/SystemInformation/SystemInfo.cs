using System;

namespace Finkit.ManicTime.Shared.SystemInformation
{
    /// <summary>
    /// What is known of the running program and its machine; Current is set once at start.
    /// </summary>
    public abstract class SystemInfo
    {
        public static SystemInfo Current { get; set; }

        protected SystemInfo(DateTimeOffset startTime, string[] arguments)
        {
            StartTime = startTime;
            Arguments = arguments;
        }

        public DateTimeOffset StartTime { get; }

        public string[] Arguments { get; }
    }
}
