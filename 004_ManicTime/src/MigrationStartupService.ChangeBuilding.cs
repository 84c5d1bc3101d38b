/*
 * Turns source activities into change-log changes for a target schema, migrating the group lists,
 * groups and folders they reference first. BuildChanges loads unmapped group lists, then groups
 * (including members of the loaded lists), then the folders of loaded groups. Each level's ids
 * come from the level before, so that order matters. Loaded records sit in a GroupMigrationState
 * beside the caller's id maps. TryMigrateGroup and TryMigrateFolder each turn a loaded record into
 * a change with the next entity id, record the new id in the map and drop the record, so later
 * references reuse the mapping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Shared.Storage.Timelines.ChangeLogs.Values.Handlers.Folders;

partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The id maps and key dictionaries are filled in place, so the caller sees every new mapping.
    /// An activity whose group or group list cannot be resolved produces no change.
    /// </summary>
    private Change[] BuildChanges(string schemaId, ChangeLogSchema schema, SourceActivity[] activities, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, string> textById, Dictionary<string, int> groupIdsByKey, Dictionary<string, int> groupListIdsByKey, Dictionary<int, int> activityIdMap, RandomSequence random, int nextAvailableEntityId, CancellationToken cancellationToken)
    {
        var state = new GroupMigrationState();
        state.FolderIdMap = folderIdMap;
        state.GroupIdMap = groupIdMap;
        state.GroupListIdMap = groupListIdMap;
        cancellationToken.ThrowIfCancellationRequested();

        // Ids already present in the group list map are filtered out, so they are not fetched
        // again.
        var groupListIds = activities
            .Where(x => x.GroupListId != null)
            .Select(x => (int)x.GroupListId)
            .Distinct()
            .Where(state.IsGroupListUnmapped)
            .ToArray();
        state.GroupListsById = new Dictionary<int, SourceGroupList>();

        if (groupListIds.Any())
        {
            CollectionExtensions.Each(sourceDatabaseReader.GetGroupLists(groupListIds, cancellationToken), state.AddGroupList);
            // A missing group list is only logged. Later, TryMigrateGroup finds it neither loaded
            // nor mapped, returns false, and the activity is skipped.
            var nonexistingGroupLists = groupListIds.Where(state.IsGroupListMissing).ToArray();
            if (nonexistingGroupLists.Any())
                Finkit.ManicTime.Shared.Logging.Log.Error($"Activity with items \"{string.Join(", ", nonexistingGroupLists)}\" not found.");
        }
        cancellationToken.ThrowIfCancellationRequested();

        // Members of the loaded group lists are added here, so TryMigrateGroup can later migrate
        // them before the list itself.
        var groupIds = activities
            .Where(x => x.GroupId != null)
            .Select(x => (int)x.GroupId)
            .Concat(state.GroupListsById.Values.SelectMany(x => x.GroupIds))
            .Distinct()
            .Where(state.IsGroupUnmapped)
            .ToArray();
        state.GroupsById = new Dictionary<int, SourceGroup>();

        if (groupIds.Any())
        {
            CollectionExtensions.Each(sourceDatabaseReader.GetGroups(groupIds, cancellationToken), state.AddGroup);
            var nonexistingGroups = groupIds.Where(state.IsGroupMissing).ToArray();
            if (nonexistingGroups.Any())
                Finkit.ManicTime.Shared.Logging.Log.Error($"GroupList with groups \"{string.Join(", ", nonexistingGroups)}\" not found.");
        }
        cancellationToken.ThrowIfCancellationRequested();

        // Folder ids are taken only from groups loaded above; a group that was already mapped
        // contributes no folder.
        var folderIds = state.GroupsById.Values
            .Where(x => x.FolderId != null)
            .Select(x => (int)x.FolderId)
            .Distinct()
            .Where(state.IsFolderUnmapped)
            .ToArray();
        state.FoldersById = new Dictionary<int, SourceFolder>();

        if (folderIds.Any())
        {
            CollectionExtensions.Each(sourceDatabaseReader.GetFolders(folderIds, cancellationToken), state.AddFolder);
            var nonexistingFolders = folderIds.Where(state.IsFolderMissing).ToArray();
            if (nonexistingFolders.Any())
                Finkit.ManicTime.Shared.Logging.Log.Error($"Folders with id \"{string.Join(", ", nonexistingFolders)}\" not found.");
        }

        var changes = new List<Change>();
        foreach (SourceActivity sourceActivity in activities)
        {
            // A false result skips the whole activity, so no change ever points at an unresolved
            // group.
            if (sourceActivity.GroupId.HasValue
                && !TryMigrateSourceGroup(schemaId, schema, sourceActivity.GroupId.Value, state.FolderIdMap, state.GroupIdMap, textById, state.GroupsById, state.FoldersById, changes, groupIdsByKey, ref random, ref nextAvailableEntityId))
                continue;

            if (sourceActivity.GroupListId.HasValue
                && !TryMigrateGroup(schemaId, schema, sourceActivity.GroupListId.Value, state.FolderIdMap, state.GroupIdMap, state.GroupListIdMap, textById, state.GroupListsById, state.GroupsById, state.FoldersById, changes, groupIdsByKey, groupListIdsByKey, ref random, ref nextAvailableEntityId))
                continue;

            // A null result means the activity yields no change, and no id is consumed for it.
            var activityValues = CreateActivityValues(schemaId, sourceActivity, textById, state.GroupIdMap, state.GroupListIdMap, activityIdMap);
            if (activityValues is null)
                continue;

            // The random sequence advances before each change, and the id is pre-incremented. For
            // example, with nextAvailableEntityId at 100, this change gets id 101.
            random = random.Next();
            var change = CreateChange(random, EntityTypes.Activity, ++nextAvailableEntityId, activityValues);
            changes.Add(change);

            // The source-to-target activity id mapping is recorded only when the target schema is
            // the application schema.
            if (!string.Equals(schema.Metadata.Name, ChangeLogSchemas.Application.Metadata.Name))
                continue;

            activityIdMap[sourceActivity.ActivityId] = change.EntityId;
        }

        return changes.ToArray();
    }

    /// <summary>
    /// Returns true when the list was migrated now, or was not loaded but already has a mapping.
    /// Returns false when it was neither loaded nor mapped, or when any member group fails. Members
    /// go first because the list's values are built from their mapped ids.
    /// </summary>
    private bool TryMigrateGroup(string schemaId, ChangeLogSchema schema, int groupListId, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, string> textById, Dictionary<int, SourceGroupList> groupLists, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupIdsByKey, Dictionary<string, int> groupListIdsByKey, ref RandomSequence random, ref int nextAvailableEntityId)
    {
        if (!groupLists.TryGetValue(groupListId, out var sourceGroupList))
            return groupListIdMap.ContainsKey(groupListId);

        foreach (var groupId in sourceGroupList.GroupIds)
        {
            if (!TryMigrateSourceGroup(schemaId, schema, groupId, folderIdMap, groupIdMap, textById, groups, folders, changes, groupIdsByKey, ref random, ref nextAvailableEntityId))
                return false;
        }

        var groupListValues = CreateGroupListValues(sourceGroupList, groupIdMap);
        // The key joins the mapped group ids from the key field with a separator taken from
        // resource strings, so two lists with the same groups in the same order share one key.
        var groupListKey = string.Join(ResourceStrings.LookupString(25089), groupListValues.GetValue<int[]>(schema.Entities[EntityTypes.GroupList].KeyName));
        // An existing target list with the same key is reused instead of emitting a duplicate
        // change, and no entity id is consumed.
        if (groupListIdsByKey.ContainsKey(groupListKey))
        {
            int existingGroupListId = groupListIdsByKey[groupListKey];
            groupListIdMap[sourceGroupList.GroupListId] = existingGroupListId;
            // Removing the loaded record sends later references to the already-mapped path at the
            // top of this method.
            groupLists.Remove(sourceGroupList.GroupListId);
            return true;
        }

        random = random.Next();
        var change = CreateChange(random, EntityTypes.GroupList, ++nextAvailableEntityId, groupListValues);
        changes.Add(change);
        groupListIdsByKey[groupListKey] = change.EntityId;
        groupListIdMap[sourceGroupList.GroupListId] = change.EntityId;
        groupLists.Remove(sourceGroupList.GroupListId);
        return true;
    }

    /// <summary>
    /// Follows the same pattern as TryMigrateGroup. A folder that is already mapped but not loaded
    /// counts as success; an unknown folder returns false.
    /// </summary>
    private static bool TryMigrateFolder(string schemaId, int folderId, Dictionary<int, int> folderIdMap, Dictionary<int, SourceFolder> folders, List<Change> changes, ref RandomSequence random, ref int nextAvailableEntityId)
    {
        if (!folders.TryGetValue(folderId, out var sourceFolder))
            return folderIdMap.ContainsKey(folderId);

        random = random.Next();
        var change = CreateChange(random, EntityTypes.Folder, ++nextAvailableEntityId, FolderHandler.FromSourceFolder(schemaId, sourceFolder));
        changes.Add(change);
        folderIdMap[sourceFolder.FolderId] = change.EntityId;
        folders.Remove(sourceFolder.FolderId);
        return true;
    }

    public static EntityKeyItem CreateEntityKey(Change change, ChangeLogSchema schema)
    {
        var keyName = schema.Entities[change.EntityType].KeyName;
        // Entity types without a key name get no index entry.
        if (keyName == null)
            return null;

        return new EntityKeyItem(change.EntityType, DescribeObject(change.Values[keyName]), ChangeKeyFormatter.Format(ChangeKeyReader.Read(change)), change.EntityId);
    }

    /// <summary>
    /// Lowercasing the JSON form makes key text case-insensitive: both "Work" and "work" serialize
    /// to "\"work\"".
    /// </summary>
    private static string DescribeObject(object value) =>
        JsonConvert.SerializeObject(value).ToLowerInvariant();
}
