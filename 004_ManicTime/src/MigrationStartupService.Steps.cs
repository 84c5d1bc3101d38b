using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

// The steps of the migration that the other parts of the class call.
internal partial class MigrationStartupService
{
    private readonly ConcurrentQueue<Change> pendingChanges = new ConcurrentQueue<Change>();

    private partial struct MigrateChangeLogsStateMachine
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public MigrationStartupService Owner;
        public MigrationInfo Info;
        public CancellationToken Cancellation;
        public IDisposable Disposable;
        public ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;
    }

    internal sealed partial class DelegateCache
    {
        internal int GetTimelineSortKey(SourceTimeline timeline) => timeline.DisplayOrder;

        internal int GetTimelineThenSortKey(SourceTimeline timeline) => timeline.TimelineId;
    }

    private static Change CreateChange(RandomSequence sequence, string entityType, int entityId, ChangeValues values)
    {
        return new Change(sequence, entityType, entityId, values);
    }

    private static bool TryMigrateSourceGroup(string schemaId, ChangeLogSchema schema, int groupId, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap,
        Dictionary<int, string> textById, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes,
        Dictionary<string, int> groupIdsByKey, ref RandomSequence random, ref int nextAvailableEntityId)
    {
        if (!groups.TryGetValue(groupId, out var sourceGroup))
            return groupIdMap.ContainsKey(groupId);

        if (sourceGroup.FolderId.HasValue
            && !TryMigrateFolder(schemaId, sourceGroup.FolderId.Value, folderIdMap, folders, changes, ref random, ref nextAvailableEntityId))
            return false;

        var values = new ChangeValues
        {
            ["Key"] = sourceGroup.Key,
            ["Name"] = sourceGroup.DisplayName,
            ["Color"] = sourceGroup.Color,
            ["FolderId"] = sourceGroup.FolderId.HasValue ? folderIdMap[sourceGroup.FolderId.Value] : (int?)null,
            ["TextData"] = textById.TryGetValue(groupId, out var text) ? text : sourceGroup.TextData
        };
        var key = sourceGroup.Key ?? sourceGroup.DisplayName;
        if (key != null && groupIdsByKey.TryGetValue(key, out var existingGroupId))
        {
            groupIdMap[groupId] = existingGroupId;
            groups.Remove(groupId);
            return true;
        }

        random = random.Next();
        var change = CreateChange(random, EntityTypes.Group, ++nextAvailableEntityId, values);
        changes.Add(change);
        if (key != null)
            groupIdsByKey[key] = change.EntityId;
        groupIdMap[groupId] = change.EntityId;
        groups.Remove(groupId);
        return true;
    }

    private static ChangeValues CreateGroupListValues(SourceGroupList groupList, Dictionary<int, int> groupIdMap)
    {
        return new ChangeValues { ["GroupIds"] = groupList.GroupIds.Select(id => groupIdMap[id]).OrderBy(id => id).ToArray() };
    }

    private static ChangeValues CreateActivityValues(string schemaId, SourceActivity activity, Dictionary<int, string> textById,
        Dictionary<int, int> groupListIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> activityIdMap)
    {
        int mappedGroupId = 0, mappedGroupListId = 0;
        if (activity.GroupId.HasValue && !groupIdMap.TryGetValue(activity.GroupId.Value, out mappedGroupId))
            return null;
        if (activity.GroupListId.HasValue && !groupListIdMap.TryGetValue(activity.GroupListId.Value, out mappedGroupListId))
            return null;

        var values = new ChangeValues
        {
            ["Name"] = activity.DisplayName,
            ["StartTime"] = activity.StartTime,
            ["EndTime"] = activity.EndTime,
            ["GroupId"] = activity.GroupId.HasValue ? mappedGroupId : (int?)null,
            ["GroupListId"] = activity.GroupListId.HasValue ? mappedGroupListId : (int?)null
        };
        var textData = textById.TryGetValue(activity.ActivityId, out var text) ? text : activity.TextData;
        foreach (var value in SourceEntityTextDataHelper.GetMappedValuesFromTextData(textData, activityIdMap))
            values[value.Key] = value.Value;
        return values;
    }

    private static byte[] SerializeChanges(ChangeDto[] changes)
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes));
    }

    private void RegisterChange(Change change, HashSet<int> usedTagIds, List<EntityKeyItem> entityKeys)
    {
        pendingChanges.Enqueue(change);
        if (change.EntityType == EntityTypes.Group)
            usedTagIds.Add(change.EntityId);
        var entityKey = change.Values == null ? null : CreateEntityKey(change, ChangeLogSchemas.Application);
        if (entityKey != null)
            entityKeys.Add(entityKey);
    }

    private async Task WriteChanges(IDatabaseTransaction transaction, SqlChangeLog changeLog, Action<long> progress, CancellationToken cancellationToken)
    {
        var result = await BulkInsertChangesAsync(transaction, pendingChanges, 0, changeLog.ChangeLog.Name, changeLog.Database?.Name, false, cancellationToken)
            .ConfigureAwait(false);
        progress(result.Item2);
    }

    /// <summary>Writes the queued changes into the change log's content and change tables; returns the changes written in all and now.</summary>
    internal async Task<Tuple<int, int>> BulkInsertChangesAsync(IDatabaseTransaction transaction, ConcurrentQueue<Change> changes, int changeCount,
        string changeLogKey, string databaseName, bool overwrite, CancellationToken cancellationToken)
    {
        var written = 0;
        Change[] batch;
        while ((batch = changes.DequeueRange(100).ToArray()).Length > 0)
        {
            var contentId = changeCount + written + 1;
            await targetCoreDatabase.CreateContentRowAsync(transaction, changeLogKey, contentId, SerializeChanges(batch.Select(ChangeDto.CreateFrom).ToArray()), cancellationToken)
                .ConfigureAwait(false);
            await targetCoreDatabase.CreateChangeRowAsync(transaction, changeLogKey, batch.Max(change => change.Order), contentId, cancellationToken)
                .ConfigureAwait(false);
            written += batch.Length;
        }
        return Tuple.Create(changeCount + written, written);
    }

    /// <summary>The source database keeps no suggestion rules of its own, so the last rule id stays as it is.</summary>
    private Task<Tuple<int, int>> MigrateSuggestionRules(IDatabaseTransaction transaction, HashSet<int> usedTagIds, int lastSuggestionRuleId,
        ISqlDatabase database, string changeLogName, bool isEnabled, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Tuple.Create(lastSuggestionRuleId, 0));
    }
}
