/*
 * Links a group statistics record to a group or a folder.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public partial class SourceDbGroupStatisticsGroup
    {
        public int GroupStatisticsGroupId { get; set; }
        
        public int GroupStatisticsId { get; set; }
        
        /// <summary>
        /// GroupId and FolderId are both nullable, so either one can be absent.
        /// </summary>
        public int? GroupId { get; set; }
        
        public int? FolderId { get; set; }
    }
}
