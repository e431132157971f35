/*
 * An immutable set of global settings: the data directory, a day-start shift, and an optional
 * database password. The log folder path is derived from the data directory, and a new copy with
 * another password can be made.
 */
using System;
using System.IO;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettingsSnapshot
    {
        private readonly string _databasePassword;

        public GlobalAppSettingsSnapshot(string dataDirectory = null, TimeSpan dayStartShift = default, string databasePassword = null)
        {
            // A null directory falls back to GlobalAppSettingsInitializer.DefaultDataDirectory().
            // The default shift is TimeSpan.Zero.
            DataDirectory = dataDirectory ?? GlobalAppSettingsInitializer.DefaultDataDirectory();
            DayStartShift = dayStartShift;
            _databasePassword = databasePassword;
        }

        public string DataDirectory { get; }

        public TimeSpan DayStartShift { get; }

        public string DataDir() => DataDirectory;

        public string LogsDir() => Path.Combine(DataDirectory, "Logs");

        /// <summary>
        /// Unlike the log folder, the temp folder sits under the system temp path and not under the
        /// data directory.
        /// </summary>
        public string TempDir() => Path.Combine(Path.GetTempPath(), "Mtc");

        /// <summary>
        /// The database password that the tracker settings file holds, null when none is set.
        /// </summary>
        public string GetDatabasePassword() => _databasePassword;

        /// <summary>
        /// Returns a new snapshot, leaving this one unchanged. Passing null gives a snapshot with
        /// no password.
        /// </summary>
        public GlobalAppSettingsSnapshot WithDatabasePassword(string databasePassword) =>
            new GlobalAppSettingsSnapshot(DataDirectory, DayStartShift, databasePassword);
    }
}
