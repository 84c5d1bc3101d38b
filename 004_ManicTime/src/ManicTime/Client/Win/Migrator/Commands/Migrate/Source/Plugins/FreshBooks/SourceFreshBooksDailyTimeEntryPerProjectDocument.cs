/*
 * Carries one FreshBooks per-project daily time entry document: the time entry ids the plugin
 * owns, plus two index strings.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public partial class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public string[] PluginOwnedTimeEntryIds { get; set; }
        
        public string Index1 { get; set; }
        
        public string Index2 { get; set; }
    }
}
