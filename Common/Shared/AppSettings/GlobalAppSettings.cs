using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// Holds the settings of this run; readers take an immutable snapshot, and each initialization
    /// step swaps in a new one.
    /// </summary>
    public class GlobalAppSettings
    {
        public const string TrackerSettingsFileName = "ManicTimeTrackerSettings.json";

        private volatile GlobalAppSettingsSnapshot _snapshot = new GlobalAppSettingsSnapshot();

        public GlobalAppSettingsSnapshot GetSnapshot() => _snapshot;

        public void Initialize(GlobalAppSettingsSnapshot snapshot)
        {
            _snapshot = snapshot;
        }

        /// <summary>
        /// Loads the database password from the tracker settings file of the data directory; with
        /// no file or no password the snapshot holds null.
        /// </summary>
        public void InitializeDatabasePassword()
        {
            var settingsFile = Path.Combine(_snapshot.DataDirectory, TrackerSettingsFileName);
            string password = null;
            if (File.Exists(settingsFile))
            {
                password = (string)JObject.Parse(File.ReadAllText(settingsFile))[SettingsFileUpdater.DatabasePasswordKey];
            }

            _snapshot = _snapshot.WithDatabasePassword(password);
        }
    }
}
