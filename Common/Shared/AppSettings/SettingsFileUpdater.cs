/*
 * Edits a JSON settings file without losing keys it doesn't know. GetUpdaterAsync reads the file
 * once into a JObject. Updater changes that object in memory, and only CommitAsync writes the
 * whole object back, so nothing reaches disk without a commit.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// Changes values of the tracker settings file and keeps the others as they are.
    /// </summary>
    public class SettingsFileUpdater
    {
        public const string DatabasePasswordKey = "DatabasePassword";

        private readonly string _settingsFilePath;

        public SettingsFileUpdater(string settingsFilePath)
        {
            _settingsFilePath = settingsFilePath;
        }

        public async Task<Updater> GetUpdaterAsync(CancellationToken cancellationToken)
        {
            // A missing file starts from an empty object. An existing file must hold a JSON
            // object, or JObject.Parse throws.
            var settings = File.Exists(_settingsFilePath)
                ? JObject.Parse(await File.ReadAllTextAsync(_settingsFilePath, cancellationToken).ConfigureAwait(false))
                : new JObject();
            // Any change another writer makes to the file after this read is overwritten when this
            // updater commits.
            return new Updater(_settingsFilePath, settings);
        }

        public class Updater : IDisposable
        {
            private readonly string _settingsFilePath;
            private readonly JObject _settings;

            /// <summary>
            /// Internal, so updaters are obtained only through GetUpdaterAsync.
            /// </summary>
            internal Updater(string settingsFilePath, JObject settings)
            {
                _settingsFilePath = settingsFilePath;
                _settings = settings;
            }

            /// <summary>
            /// A null password removes the value from the file.
            /// </summary>
            public void SetDatabasePassword(string password)
            {
                if (password == null)
                {
                    // Removing a key that isn't there does nothing.
                    _settings.Remove(DatabasePasswordKey);
                }
                else
                {
                    // Stored as a JSON string, replacing any earlier value.
                    _settings[DatabasePasswordKey] = password;
                }
            }

            public Task CommitAsync(CancellationToken cancellationToken)
            {
                // GetFullPath turns a bare name such as "settings.json" into a full path.
                // Otherwise GetDirectoryName would give an empty string, which CreateDirectory
                // rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_settingsFilePath)));
                // Rewrites the entire file, indented. Other keys survive because they are still in
                // the parsed object.
                return File.WriteAllTextAsync(_settingsFilePath, _settings.ToString(Formatting.Indented), cancellationToken);
            }

            /// <summary>
            /// Disposing neither writes nor rolls back, so an uncommitted change is simply dropped.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
