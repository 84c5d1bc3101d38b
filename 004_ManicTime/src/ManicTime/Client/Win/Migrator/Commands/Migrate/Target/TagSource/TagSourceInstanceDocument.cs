/*
 * Represents one tag source instance as stored in the target database. Its id, update time and
 * timestamp are read-only and come only through the full constructor, which the database uses when
 * it rebuilds an item from metadata. The other fields, such as name, provider id, starting tags,
 * approval flag and dynamic settings, can be changed freely.
 */
using System;
using System.Dynamic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public partial class TagSourceInstanceDocument
    {
        private readonly int tagSourceInstanceId;
        private string serviceProviderId;
        private string name;
        private string[] startingTags;
        private bool isApprovedTagSource;
        /// <summary>
        /// Kept as an ExpandoObject so each provider can store its own settings shape.
        /// </summary>
        private ExpandoObject settings;
        private readonly DateTime updatedUtcTime;
        private readonly string timestamp;

        public int TagSourceInstanceId => tagSourceInstanceId;

        public string ServiceProviderId { get => serviceProviderId; set => serviceProviderId = value; }

        public string Name { get => name; set => name = value; }

        public string[] StartingTags { get => startingTags; set => startingTags = value; }

        public bool IsApprovedTagSource { get => isApprovedTagSource; set => isApprovedTagSource = value; }

        public ExpandoObject Settings { get => settings; set => settings = value; }

        public DateTime UpdatedUtcTime => updatedUtcTime;

        public string Timestamp => timestamp;

        /// <summary>
        /// Leaves the id at 0, the update time at DateTime.MinValue and the timestamp null, since
        /// the readonly fields can only be set by the other constructor.
        /// </summary>
        public TagSourceInstanceDocument()
        {
        }

        public TagSourceInstanceDocument(int tagSourceInstanceId, string serviceProviderId, string name, string[] startingTags, bool isApprovedTagSource, ExpandoObject settings, DateTime updatedUtcTime, string timestamp)
        {
            this.tagSourceInstanceId = tagSourceInstanceId;
            this.ServiceProviderId = serviceProviderId;
            this.Name = name;
            this.StartingTags = startingTags;
            this.IsApprovedTagSource = isApprovedTagSource;
            this.Settings = settings;
            this.updatedUtcTime = updatedUtcTime;
            this.timestamp = timestamp;
        }
    }
}
