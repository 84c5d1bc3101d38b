/*
 * Holds the selected timelines as a string array through a plain read-write property, and the
 * array is null until set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimelineSelectViewSave
    {
        string[] selectedTimelines;

        public string[] SelectedTimelines
        {
            get { return selectedTimelines; }
            set { selectedTimelines = value; }
        }
    }
}
