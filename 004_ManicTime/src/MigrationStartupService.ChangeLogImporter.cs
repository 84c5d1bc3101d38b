/*
 * Supplies small delegate helpers for a migration pipeline that turns batches of changes into
 * indexed, serialized change sets, checks source activities and groups for mapped identifiers, and
 * picks skip codes for timelines by type name. ChangeLogImporter collects changes in a concurrent
 * queue and records entity keys for activity changes. It then bulk-inserts that queue inside the
 * given transaction and reports running progress, so changes must be queued before ImportAsync
 * runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService {
    internal sealed partial class DelegateCache {
        /// <summary>
        /// Pairs the batch's position index with its changes; SerializeChangeSet carries that index
        /// forward as First.
        /// </summary>
        internal Pair<int, Change[]> CreateChangeSet(Change[] changes, int index) {
            return new Pair<int, Change[]>(index, changes);
        }

        internal Triple<int, Change[], byte[]> SerializeChangeSet(Pair<int, Change[]> changeSet) {
            // Each change is converted to a ChangeDto before serializing, and the bytes travel
            // with the original changes as the triple's Third.
            return new Triple<int, Change[], byte[]>(changeSet.First, changeSet.Second, SerializeChanges(changeSet.Second.Select(ChangeDto.CreateFrom).ToArray()));
        }

        /// <summary>
        /// Only the index comes back, so callers identify a saved set by its position.
        /// </summary>
        internal int SaveChangeSet(Triple<int, Change[], byte[]> changeSet) {
            return changeSet.First;
        }

        internal bool IsActivityChange(Change change) {
            return change.EntityType == EntityTypes.Activity;
        }

        /// <summary>
        /// Call GetMappedActivityId only after this returns true, because reading Value on an empty
        /// nullable throws InvalidOperationException.
        /// </summary>
        internal bool IsMappedActivity(SourceActivity activity) {
            return activity.GroupId.HasValue;
        }

        internal int GetMappedActivityId(SourceActivity activity) {
            return activity.GroupId.Value;
        }

        internal bool IsMappedActivityByKey(SourceActivity activity) {
            return activity.GroupListId.HasValue;
        }

        internal int GetMappedActivityKey(SourceActivity activity) {
            return activity.GroupListId.Value;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList) {
            return groupList.GroupIds;
        }

        internal bool IsMappedGroup(SourceGroup group) {
            return group.FolderId.HasValue;
        }

        internal int GetMappedGroupId(SourceGroup group) {
            return group.FolderId.Value;
        }

        /// <summary>
        /// Returns 0 only for an exact, case-sensitive match of the type name and 1 for anything
        /// else.
        /// </summary>
        internal int GetTimelineSkipCode(SourceTimeline timeline) {
            if (!string.Equals(timeline.TypeName, "<unreadable>")) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same rule as GetTimelineSkipCode, but compared against the application change-log schema
        /// name.
        /// </summary>
        internal int GetChangeLogSkipCode(SourceTimeline timeline) {
            if (!string.Equals(timeline.TypeName, ChangeLogSchemas.Application.Name.ToString())) {
                return 1;
            }
            return 0;
        }
    }

    internal sealed class ChangeLogImporter {
        public Timeline timeline;
        public MigrationStartupService owner;
        public IDatabaseTransaction transaction;
        public CancellationToken cancellationToken;
        public ConcurrentQueue<Change> changeQueue;
        public List<EntityKeyItem> entityKeys;
        /// <summary>
        /// Passed into each bulk insert and then replaced by that insert's first result.
        /// </summary>
        public int changeCount;
        public SqlChangeLog sqlChangeLog;
        public int progressTotal;
        public Action<long> progressReporter;
        public Func<Task> completionCallback;

        /// <summary>
        /// Every change is queued, but only activity changes also get an entity key built from the
        /// timeline's schema, so timeline must be set first.
        /// </summary>
        internal void QueueChange(Change change) {
            changeQueue.Enqueue(change);
            if (change.EntityType == EntityTypes.Activity) {
                entityKeys.Add(CreateEntityKey(change, timeline.Schema));
            }
        }

        internal async Task ImportAsync() {
            using (ManicTime.Client.Win.Migrator.OperationScope.Start("<unreadable>", null)) {
                var result = await owner.BulkInsertChangesAsync(transaction, changeQueue, changeCount, sqlChangeLog.TableName, sqlChangeLog.Database.Name, false, cancellationToken).ConfigureAwait(false);
                changeCount = result.Item1;
                // Progress accumulates across imports, and the reporter receives the cumulative
                // total rather than this batch's share.
                progressTotal += result.Item2;
                progressReporter(progressTotal);
            }
        }
    }
}
