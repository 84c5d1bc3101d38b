/*
 * Holds the mappings built up during a migration: source server ids to target server id strings,
 * source timeline ids to target ViewTimeline objects, and an optional primary source server id.
 * The constructor creates both dictionaries once and the properties hand them out by reference, so
 * callers fill them in place. The primary id can only be changed through SetPrimaryServer.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public partial class MigrationInfo
    {
        private readonly Dictionary<int, string> sourceServerIdToTargetServerIdMap;
        /// <summary>
        /// Stays null until SetPrimaryServer is called, and passing null clears it again.
        /// </summary>
        private int? primarySourceServerId;
        private readonly Dictionary<int, ViewTimeline> sourceTimelineIdToTargetTimelineMap;

        public Dictionary<int, string> SourceServerIdToTargetServerIdMap
        {
            get { return sourceServerIdToTargetServerIdMap; }
        }

        public int? PrimarySourceServerId
        {
            get { return primarySourceServerId; }
            private set { primarySourceServerId = value; }
        }

        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap
        {
            get { return sourceTimelineIdToTargetTimelineMap; }
        }

        public MigrationInfo()
        {
            sourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            sourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }
}
