/*
 * Mutable timesheet date range settings: a range type plus From and To integers, each kept in its
 * own field.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        SourceDateRangeType dateRangeType;
        /// <summary>
        /// Both bounds start at zero, and nothing checks that From is not after To.
        /// </summary>
        int from;
        int to;

        public SourceDateRangeType DateRangeType
        {
            get { return dateRangeType; }
            set { dateRangeType = value; }
        }

        public int From
        {
            get { return from; }
            set { from = value; }
        }

        public int To
        {
            get { return to; }
            set { to = value; }
        }
    }
}
