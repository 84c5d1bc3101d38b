/*
 * Holds a top statistics record: a count, a top type string and an optional folder.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public partial class SourceDbTopStatistics
    {
        public int TopStatisticsId { get; set; }
        
        public int TopCount { get; set; }
        
        public string TopType { get; set; }
        
        public int? FolderId { get; set; }
    }
}
