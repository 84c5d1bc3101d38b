/*
 * Mutable settings for a timesheet's columns view: whether comments are included, whether
 * zero-result columns are hidden, and a list of column type codes.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        bool includeComments;
        bool hideZeroResultColumns;
        /// <summary>
        /// Null until assigned, and the property returns the same array reference it stores rather
        /// than a copy.
        /// </summary>
        int[] columnTypes;

        public bool IncludeComments
        {
            get { return includeComments; }
            set { includeComments = value; }
        }

        public bool HideZeroResultColumns
        {
            get { return hideZeroResultColumns; }
            set { hideZeroResultColumns = value; }
        }

        public int[] ColumnTypes
        {
            get { return columnTypes; }
            set { columnTypes = value; }
        }
    }
}
