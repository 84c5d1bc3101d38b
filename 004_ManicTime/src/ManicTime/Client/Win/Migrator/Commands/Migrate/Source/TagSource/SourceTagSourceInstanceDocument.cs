/*
 * Holds a tag source instance: its provider id, name, starting tags, approval flag and settings,
 * plus a document id.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public partial class SourceTagSourceInstanceDocument
    {
        public string ServiceProviderId { get; set; }
        
        public string Name { get; set; }
        
        public string[] StartingTags { get; set; }

        public bool IsApprovedTagSource { get; set; }
        
        /// <summary>
        /// Settings stay serialized as one string, and nothing here parses them.
        /// </summary>
        public string SerializedSettings { get; set; }
        
        public int DocumentId { get; set; }
    }
}
