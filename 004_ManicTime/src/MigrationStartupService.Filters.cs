/*
 * Small holder classes whose public fields are set first and whose instance methods then act as
 * predicates or lookups over migration source groups, folders and integer id maps.
 * GroupMigrationState keeps, for group lists, groups and folders, one id-to-id map and one by-id
 * object cache; its Add methods use Dictionary.Add, so a repeated id throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Finkit.ManicTime.Shared.StartupServices;

internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class ComputerUsageContext
    {
        /// <summary>
        /// First throws InvalidOperationException if no group has this display name; if several do,
        /// it returns the first one in dictionary enumeration order.
        /// </summary>
        internal SourceGroup FindGroupByName(string name)
        {
            var matcher = new GroupNameMatcher();
            matcher.TargetName = name;
            return Groups.Values.First(matcher.MatchesTargetName);
        }
    }

    internal sealed class GroupNameFilter
    {
        public string ExpectedName;

        internal bool MatchesExpectedName(SourceGroup group)
        {
            // Static string.Equals compares ordinally and case-sensitively, and two nulls compare
            // equal, matching the == comparison in GroupNameMatcher.
            return string.Equals(group.DisplayName, ExpectedName);
        }
    }

    internal sealed class GroupNameMatcher
    {
        public string TargetName;

        internal bool MatchesTargetName(SourceGroup group)
        {
            return group.DisplayName == TargetName;
        }
    }

    internal sealed class FolderRunContext
    {
        public Dictionary<int, int> IdMap;

        /// <summary>
        /// IdMap must be assigned before the call; an id is unmapped only when it is absent as a
        /// key, whatever value other keys hold.
        /// </summary>
        internal bool IsUnmapped(int id)
        {
            return !IdMap.ContainsKey(id);
        }
    }

    internal sealed class FolderFilterContext
    {
        public int[] AllowedIds;
        public Func<SourceFolder, bool> FolderPredicate;

        internal bool IsAllowedFolder(SourceFolder folder)
        {
            // Linear LINQ scan of the array per call, so each check costs time proportional to
            // AllowedIds.Length.
            return AllowedIds.Contains(folder.FolderId);
        }
    }

    /// <summary>
    /// Each kind has a map whose presence is checked by the Unmapped methods and a cache filled and
    /// checked separately, so an id can be mapped without being cached or the reverse.
    /// </summary>
    internal sealed class GroupMigrationState
    {
        public Dictionary<int, int> GroupListIdMap;
        public Dictionary<int, SourceGroupList> GroupListsById;
        public Dictionary<int, int> GroupIdMap;
        public Dictionary<int, SourceGroup> GroupsById;
        public Dictionary<int, int> FolderIdMap;
        public Dictionary<int, SourceFolder> FoldersById;

        internal bool IsGroupListUnmapped(int id)
        {
            return !GroupListIdMap.ContainsKey(id);
        }

        internal void AddGroupList(SourceGroupList groupList)
        {
            GroupListsById.Add(groupList.GroupListId, groupList);
        }

        internal bool IsGroupListMissing(int id)
        {
            return !GroupListsById.ContainsKey(id);
        }

        internal bool IsGroupUnmapped(int id)
        {
            return !GroupIdMap.ContainsKey(id);
        }

        internal void AddGroup(SourceGroup group)
        {
            GroupsById.Add(group.GroupId, group);
        }

        internal bool IsGroupMissing(int id)
        {
            return !GroupsById.ContainsKey(id);
        }

        internal bool IsFolderUnmapped(int id)
        {
            return !FolderIdMap.ContainsKey(id);
        }

        internal void AddFolder(SourceFolder folder)
        {
            FoldersById.Add(folder.FolderId, folder);
        }

        internal bool IsFolderMissing(int id)
        {
            return !FoldersById.ContainsKey(id);
        }
    }

    internal sealed class PairValueFilter
    {
        public int ExpectedValue;

        /// <summary>
        /// Tests the pair's value, not its key: with {5→9, 7→9} and ExpectedValue 9, both pairs
        /// match.
        /// </summary>
        internal bool MatchesExpectedValue(KeyValuePair<int, int> pair)
        {
            return pair.Value == ExpectedValue;
        }
    }
}
