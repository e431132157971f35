using Finkit.ManicTime.Shared.SystemInformation;

namespace Finkit.ManicTime.Shared.Logging.LogEntries
{
    /// <summary>
    /// The first log line of a run: the program, its version, when it started and its arguments.
    /// </summary>
    public class ApplicationStartLogEntry
    {
        public override string ToString()
        {
            var name = MainAssembly.Current?.GetName();
            var systemInfo = SystemInfo.Current;
            return $"Application started: {name?.Name} {name?.Version} at {systemInfo?.StartTime:O}, arguments: {string.Join(" ", systemInfo?.Arguments ?? new string[0])}";
        }
    }
}
