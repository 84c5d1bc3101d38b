/*
 * Mutable rounding settings for a timesheet: an on/off switch, a precision, a RoundingOption from
 * the shared timesheet library and a flag against rounding to zero, each stored as given.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        bool enableRounding;
        /// <summary>
        /// A plain integer with no range check, so zero and negative values are kept.
        /// </summary>
        int roundingPrecision;
        RoundingOption roundingOption;
        bool neverRoundToZero;

        public bool EnableRounding
        {
            get { return enableRounding; }
            set { enableRounding = value; }
        }

        public int RoundingPrecision
        {
            get { return roundingPrecision; }
            set { roundingPrecision = value; }
        }

        public RoundingOption RoundingOption
        {
            get { return roundingOption; }
            set { roundingOption = value; }
        }

        public bool NeverRoundToZero
        {
            get { return neverRoundToZero; }
            set { neverRoundToZero = value; }
        }
    }
}
