/*
 * A mutable settings holder for a saved timesheet columns view: two flags and an array of column
 * type codes, each readable and writable through a plain property.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets {
    public class SourceColumnsViewSave {
        private bool _includeComments;

        private bool _hideZeroResultColumns;

        /// <summary>
        /// This is null until ColumnTypes is set, and the setter keeps the given array reference.
        /// </summary>
        private int[] _columnTypes;

        public bool IncludeComments {
            get {
                return _includeComments;
            }

            set {
                _includeComments = value;
            }
        }

        public bool HideZeroResultColumns {
            get {
                return _hideZeroResultColumns;
            }

            set {
                _hideZeroResultColumns = value;
            }
        }

        public int[] ColumnTypes {
            get {
                return _columnTypes;
            }

            set {
                _columnTypes = value;
            }
        }
    }
}
