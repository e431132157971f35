/*
 * Holds saved timesheet rounding settings as four independent settable properties: an on/off
 * switch, an integer precision, a RoundingOption value from the imported timesheet namespace and a
 * flag about rounding to zero.
 */
using Oblatix.ManicTime.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets {
    public class SourceRoundViewSave {
        private bool _enableRounding;

        /// <summary>
        /// Stored as given whether or not EnableRounding is set; no range check is applied, so zero
        /// or negative values are kept.
        /// </summary>
        private int _roundingPrecision;

        private RoundingOption _roundingOption;

        private bool _neverRoundToZero;

        public bool EnableRounding {
            get {
                return _enableRounding;
            }

            set {
                _enableRounding = value;
            }
        }

        public int RoundingPrecision {
            get {
                return _roundingPrecision;
            }

            set {
                _roundingPrecision = value;
            }
        }

        public RoundingOption RoundingOption {
            get {
                return _roundingOption;
            }

            set {
                _roundingOption = value;
            }
        }

        public bool NeverRoundToZero {
            get {
                return _neverRoundToZero;
            }

            set {
                _neverRoundToZero = value;
            }
        }
    }
}
