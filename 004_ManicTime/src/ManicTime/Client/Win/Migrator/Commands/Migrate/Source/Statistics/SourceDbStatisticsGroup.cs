/*
 * Holds a statistics group: its name, display order, group type, optional graph type, grouping,
 * update timestamp and optional timeline.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public partial class SourceDbStatisticsGroup
    {
        public int StatisticsGroupId { get; set; }

        public string Name { get; set; }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// Group type and GroupBy are plain ints, not enums.
        /// </summary>
        public int StatisticsGroupType { get; set; }

        public int? GraphType { get; set; }

        public int GroupBy { get; set; }

        /// <summary>
        /// The timestamp is an int, not a DateTime.
        /// </summary>
        public int UpdatedTimestamp { get; set; }

        public int? TimelineId { get; set; }
    }
}
