/*
 * A mutable record of a saved timesheet date range: a range type plus integer From and To values,
 * which can be set in any order.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets {
    public class SourceDateRangeViewSave {
        private SourceDateRangeType _dateRangeType;

        /// <summary>
        /// From and To default to zero and are never checked against each other, so From may be
        /// larger than To.
        /// </summary>
        private int _from;

        private int _to;

        public SourceDateRangeType DateRangeType {
            get {
                return _dateRangeType;
            }

            set {
                _dateRangeType = value;
            }
        }

        public int From {
            get {
                return _from;
            }

            set {
                _from = value;
            }
        }

        public int To {
            get {
                return _to;
            }

            set {
                _to = value;
            }
        }
    }
}
