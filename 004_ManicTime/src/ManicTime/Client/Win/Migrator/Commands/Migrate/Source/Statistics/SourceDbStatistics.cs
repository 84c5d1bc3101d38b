/*
 * Holds one statistics record: its name, colour, visibility, type, the statistics group it belongs
 * to and an optional timeline.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public partial class SourceDbStatistics
    {
        public int StatisticsId { get; set; }
        
        public string Name { get; set; }
        
        public int Color { get; set; }
        
        public bool IsVisible { get; set; }
        
        /// <summary>
        /// The type is stored as a string, not as an enum.
        /// </summary>
        public string StatisticsType { get; set; }
        
        /// <summary>
        /// The group id is required, while TimelineId is nullable.
        /// </summary>
        public int StatisticsGroupId { get; set; }
        
        public int? TimelineId { get; set; }
    }
}
