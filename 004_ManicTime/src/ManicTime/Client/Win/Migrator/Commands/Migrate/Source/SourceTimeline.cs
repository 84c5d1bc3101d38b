/*
 * Carries one source timeline's type names, display name and order, source address, update
 * interval and text data. All of these are read-only after construction except TimelineId, which
 * has a public setter so the id can be replaced later.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceTimeline
    {
        public int TimelineId { get; set; }
        public string TypeName { get; }
        public string DisplayName { get; }
        public int DisplayOrder { get; }
        public string GenericTypeName { get; }
        public string SourceTypeName { get; }
        public string SourceAddress { get; }
        public int UpdateInterval { get; }
        public string TextData { get; }

        /// <summary>
        /// Each argument is copied straight into its property with no validation, so null strings
        /// and any integer values are kept exactly as given.
        /// </summary>
        public SourceTimeline(
            int timelineId,
            string typeName,
            string displayName,
            int displayOrder,
            string genericTypeName,
            string sourceTypeName,
            string sourceAddress,
            int updateInterval,
            string textData)
        {
            TimelineId = timelineId;
            TypeName = typeName;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            GenericTypeName = genericTypeName;
            SourceTypeName = sourceTypeName;
            SourceAddress = sourceAddress;
            UpdateInterval = updateInterval;
            TextData = textData;
        }
    }
}
