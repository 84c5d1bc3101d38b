/*
 * Holds a cached tag list for one tag source instance, together with a timestamp.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public partial class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceItem[] Tags { get; set; }
        
        /// <summary>
        /// The timestamp is kept as a string.
        /// </summary>
        public string Timestamp { get; set; }
        
        public int TagSourceInstanceId { get; set; }
    }
}
