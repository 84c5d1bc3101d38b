/*
 * Links a local timeline to a server timeline for a server, with a key for update state.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public partial class SourceTimelineShare
    {
        public int TimelineShareId { get; set; }

        public int ServerId { get; set; }

        public int TimelineId { get; set; }

        /// <summary>
        /// This id is a string, while the local TimelineId is an int.
        /// </summary>
        public string ServerTimelineId { get; set; }

        public string UpdateStateKey { get; set; }
    }
}
