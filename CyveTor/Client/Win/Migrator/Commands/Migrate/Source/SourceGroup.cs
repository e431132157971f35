/*
 * Carries one group from the migration source: id, display name, color, two icon byte arrays, an
 * optional folder id, text data, a key and two flags. Values are set once in the constructor and
 * read through get-only properties. The only way to derive a variant is WithoutFolder, which
 * yields a second instance that differs only in having no folder.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
    public class SourceGroup {
        private readonly int _groupId;

        private readonly string _displayName;

        private readonly int _color;

        private readonly byte[] _icon16;

        private readonly byte[] _icon32;

        /// <summary>
        /// Null means the group belongs to no folder, which is the state WithoutFolder produces.
        /// </summary>
        private readonly int? _folderId;

        private readonly string _textData;

        private readonly string _key;

        private readonly bool _deleteWhenNotUsed;

        private readonly bool _skipColor;

        public int GroupId {
            get {
                return _groupId;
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

        public byte[] Icon16 {
            get {
                return _icon16;
            }
        }

        public byte[] Icon32 {
            get {
                return _icon32;
            }
        }

        public int? FolderId {
            get {
                return _folderId;
            }
        }

        public string TextData {
            get {
                return _textData;
            }
        }

        public string Key {
            get {
                return _key;
            }
        }

        public bool DeleteWhenNotUsed {
            get {
                return _deleteWhenNotUsed;
            }
        }

        public bool SkipColor {
            get {
                return _skipColor;
            }
        }

        /// <summary>
        /// Assigns every argument to its field without validation or copying, so the icon arrays
        /// are the very arrays the caller passed in.
        /// </summary>
        public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor) {
            _groupId = groupId;
            _displayName = displayName;
            _color = color;
            _icon16 = icon16;
            _icon32 = icon32;
            _folderId = folderId;
            _textData = textData;
            _key = key;
            _deleteWhenNotUsed = deleteWhenNotUsed;
            _skipColor = skipColor;
        }

        /// <summary>
        /// Builds a new group that passes every value through unchanged except FolderId, which
        /// becomes null, and leaves this instance untouched; both instances share the same icon
        /// arrays. For example, a group with FolderId 7 yields a copy whose FolderId is null.
        /// </summary>
        public SourceGroup WithoutFolder() {
            return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, default(int?), TextData, Key, DeleteWhenNotUsed, SkipColor);
        }
    }
}
