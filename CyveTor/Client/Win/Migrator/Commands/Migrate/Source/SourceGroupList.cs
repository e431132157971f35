/*
 * Describes a list of groups from the migration source. It refers to its members only by an array
 * of group ids rather than by group objects, and also holds a delete-when-not-used flag and an
 * optional color, all fixed at construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
    public class SourceGroupList {
        private readonly int _groupListId;

        private readonly bool _deleteWhenNotUsed;

        /// <summary>
        /// This is nullable, unlike the int color on a single group, so a list can carry no color
        /// at all.
        /// </summary>
        private readonly int? _color;

        private readonly int[] _groupIds;

        public int GroupListId {
            get {
                return _groupListId;
            }
        }

        public bool DeleteWhenNotUsed {
            get {
                return _deleteWhenNotUsed;
            }
        }

        public int? Color {
            get {
                return _color;
            }
        }

        public int[] GroupIds {
            get {
                return _groupIds;
            }
        }

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds) {
            _groupListId = groupListId;
            _deleteWhenNotUsed = deleteWhenNotUsed;
            _color = color;
            _groupIds = groupIds;
        }
    }
}
