/*
 * Holds one folder read from the migration source as four values fixed at construction: an integer
 * id, a display name, an integer color and a key string. Each field is readonly behind a get-only
 * property, so an instance never changes once built.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
    public class SourceFolder {
        private readonly int _folderId;

        private readonly string _displayName;

        private readonly int _color;

        private readonly string _key;

        public int FolderId {
            get {
                return _folderId;
            }
        }

        public string DisplayName {
            get {
                return _displayName;
            }
        }

        public int Color {
            get {
                return _color;
            }
        }

        public string Key {
            get {
                return _key;
            }
        }

        /// <summary>
        /// Stores each argument as given with no checks, so a null name or key is kept as null.
        /// </summary>
        public SourceFolder(int folderId, string displayName, int color, string key) {
            _folderId = folderId;
            _displayName = displayName;
            _color = color;
            _key = key;
        }
    }
}
