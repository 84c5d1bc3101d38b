/*
 * Gathers one source timesheet's saved view settings (date range, total type, columns, timeline
 * selection and rounding) together with a filter string, a time format flag, a name and a name
 * translation key. Each is a plain read-write property over its own field. The nested settings
 * objects are stored by reference, so changes made through a returned object are also seen by this
 * timesheet.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public partial class SourceTimeSheet
    {
        /// <summary>
        /// Reference fields like this one start as null until assigned, so readers of
        /// DateRangeViewSave and the other nested settings should expect a missing object.
        /// </summary>
        SourceDateRangeViewSave dateRangeViewSave;

        TotalType totalByViewSave;

        SourceColumnsViewSave columnsViewSave;

        SourceTimelineSelectViewSave timelineSelectViewSave;

        SourceRoundViewSave roundViewSave;

        string filter;

        bool useTimeFormat;

        string name;

        string nameTranslationKey;

        public SourceDateRangeViewSave DateRangeViewSave
        {
            get { return dateRangeViewSave; }
            set { dateRangeViewSave = value; }
        }

        public TotalType TotalByViewSave
        {
            get { return totalByViewSave; }
            set { totalByViewSave = value; }
        }

        public SourceColumnsViewSave ColumnsViewSave
        {
            get { return columnsViewSave; }
            set { columnsViewSave = value; }
        }

        public SourceTimelineSelectViewSave TimelineSelectViewSave
        {
            get { return timelineSelectViewSave; }
            set { timelineSelectViewSave = value; }
        }

        public SourceRoundViewSave RoundViewSave
        {
            get { return roundViewSave; }
            set { roundViewSave = value; }
        }

        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        public bool UseTimeFormat
        {
            get { return useTimeFormat; }
            set { useTimeFormat = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string NameTranslationKey
        {
            get { return nameTranslationKey; }
            set { nameTranslationKey = value; }
        }
    }
}
