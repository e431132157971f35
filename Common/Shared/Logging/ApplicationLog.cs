/*
 * A process-wide text log. Initialize creates the log folder and records the file path. Every
 * write then appends one line holding the local time with milliseconds and UTC offset, a level,
 * and the text. Writes made before Initialize, or with no path set, are silently dropped.
 */
using System;
using System.IO;

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>
    /// Appends timestamped lines to the log file; until Initialize names the file, writes are
    /// dropped.
    /// </summary>
    public static class ApplicationLog
    {
        private static readonly object SyncRoot = new object();
        private static string _logFilePath;

        public static void Initialize(string logFilePath)
        {
            // The path must include a folder part, because an empty folder name from a bare file
            // name makes CreateDirectory throw.
            Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            // The path is published only after its folder exists, so the first append can't fail
            // for a missing folder.
            _logFilePath = logFilePath;
        }

        public static void WriteInfo(object entry) => Write("INFO", entry?.ToString());

        /// <summary>
        /// The format is applied only when arguments are given, so a message with braces and no
        /// arguments is written literally.
        /// </summary>
        public static void WriteInfo(string format, params object[] args) =>
            Write("INFO", args == null || args.Length == 0 ? format : string.Format(format, args));

        /// <summary>
        /// A null exception writes a line with an empty text.
        /// </summary>
        public static void WriteError(Exception exception) => Write("ERROR", exception?.ToString());

        private static void Write(string level, string text)
        {
            // The lock serializes appends from all threads in this process and guards the read of
            // the path.
            lock (SyncRoot)
            {
                if (_logFilePath == null) return;
                File.AppendAllText(_logFilePath, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {level} {text}{Environment.NewLine}");
            }
        }
    }
}
