/*
 * Holds one recent search: its text and the id of its timeline.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearch
    {
        public string SearchText { get; set; }
        
        public int TimelineId { get; set; }
    }
}
