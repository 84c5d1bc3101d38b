/*
 * Runs a database migration as a startup service. StartAsync awaits its stages strictly in
 * sequence: prepare, clear staging, read timelines, migrate change logs, finalize. One
 * MigrationInfo instance is created per run and passed from the timeline-reading stage to the
 * change-log stage, so those two stages share its state. PrepareAsync reads the source settings,
 * may copy the user name into global app settings, and creates the environment document in a
 * transaction. DelegateCache holds static delegates used as LINQ keys and predicates;
 * SortTimelines creates two of them on first use and reuses them after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Created once so the later stages fill and read the same instance; the order of the calls
        // below matters for that reason.
        var migrationInfo = new MigrationInfo();

        await PrepareAsync(cancellationToken)
            .ConfigureAwait(false);

        await ClearStagingAsync(cancellationToken)
            .ConfigureAwait(false);

        await ReadTimelinesAsync(migrationInfo, cancellationToken)
            .ConfigureAwait(false);

        await MigrateChangeLogsAsync(migrationInfo, cancellationToken)
            .ConfigureAwait(false);

        await FinalizeAsync(cancellationToken)
            .ConfigureAwait(false);

        // Completed is set and the cursor made visible only when every stage returned without
        // throwing; an exception skips both.
        Console.CursorVisible = true;
        MigrationResult.Completed = true;
        return StartupServiceStartResult.Success;
    }

    /// <summary>
    /// Nothing is held between calls, so stopping just returns an already completed task.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    private async Task PrepareAsync(CancellationToken cancellationToken)
    {
        using (ConsoleEntry.WriteStep("Reading data from a source database", null))
        {
            var sourceSettings = sourceDatabaseReader.GetDatabaseSettings(cancellationToken);
            // A missing source returns early without storing settings or creating the environment
            // document, but StartAsync still runs the stages that follow.
            if (sourceSettings == null)
            {
                Console.WriteLine("Source database does not exist");
                return;
            }

            // The name is stored when IsMultiUser is false, or when it is unset and the name
            // matches the current Windows identity exactly (ordinal, case-sensitive). For example,
            // IsMultiUser null with "PC\\anna" stored and "pc\\anna" running is not stored.
            // IsMultiUser true never stores it.
            if (!string.IsNullOrEmpty(sourceSettings.UserName)
                && (sourceSettings.IsMultiUser == false
                    || (!sourceSettings.IsMultiUser.HasValue
                        && string.Equals(sourceSettings.UserName, WindowsIdentity.GetCurrent().Name))))
            {
                // The updater is disposed only after SaveAsync completes, so the value is saved
                // before it is released.
                using (var settingsUpdater = await globalAppSettings.GetUpdaterAsync(cancellationToken)
                    .ConfigureAwait(false))
                {
                    settingsUpdater.Set("UserNameSettingKey", sourceSettings.UserName);
                    await settingsUpdater.SaveAsync(cancellationToken)
                        .ConfigureAwait(false);
                }
            }

            using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken)
                .ConfigureAwait(false))
            {
                await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, sourceSettings.Schema, cancellationToken)
                    .ConfigureAwait(false);

                // Commit is reached only if CreateEnvironmentDocumentAsync did not throw;
                // otherwise the transaction is disposed uncommitted.
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Sorting is deferred: OrderBy and ThenBy run only when the caller enumerates the result, and
    /// ties on both keys keep their input order.
    /// </summary>
    private static IEnumerable<SourceTimeline> SortTimelines(IEnumerable<SourceTimeline> timelines)
    {
        // The first call stores a delegate bound to DelegateCache.Instance in the static field;
        // later calls reuse that stored delegate instead of creating a new one.
        var orderSelector = DelegateCache.TimelineOrderSelector
            ?? (DelegateCache.TimelineOrderSelector = DelegateCache.Instance.GetTimelineSortKey);
        var thenOrderSelector = DelegateCache.TimelineThenOrderSelector
            ?? (DelegateCache.TimelineThenOrderSelector = DelegateCache.Instance.GetTimelineThenSortKey);

        return timelines.OrderBy(orderSelector).ThenBy(thenOrderSelector);
    }

    [Serializable]
    internal sealed partial class DelegateCache
    {
        /// <summary>
        /// The single instance that cached delegates are bound to; its methods read only their
        /// arguments.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Each field starts null and is filled by whichever caller first needs it, using the ??
        /// assignment pattern shown in SortTimelines.
        /// </summary>
        public static Func<SourceTimeline, SourceTimeline> IdentityTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> ViewTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> ViewTimelineKeySelector;
        public static Func<Change, int> ChangeOrderSelector;
        public static Func<Change, int> ChangeTimestampSelector;
        public static Func<Change, int> ChangeSequenceSelector;
        public static Func<SettingsServerDto, bool> SettingsMissingPredicate;
        public static Func<SourceFolder, int> FolderKeySelector;
        public static Func<SourceGroup, int> GroupKeySelector;
        public static Func<SourceGroup, bool> GroupValuePredicate;
        public static Func<SourceGroup, int> GroupNullableKeySelector;
        public static Func<SourceFolder, int> FolderSortKeySelector;
        public static Func<SourceFolder, int> FolderPathKeySelector;
        public static Func<SourceFolder, int> FolderDepthKeySelector;
        public static Func<Change[], int, Pair<int, Change[]>> ChangeIndexPairSelector;
        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChangePairSerializer;
        public static Func<Triple<int, Change[], byte[]>, int> SerializedSizeSelector;
        public static Func<Change, bool> ChangeIncludedPredicate;
        public static Func<SourceActivity, bool> ActivityFilterPredicate;
        public static Func<SourceActivity, int> ActivityKeySelector;
        public static Func<SourceActivity, bool> ActivityValidPredicate;
        public static Func<SourceActivity, int> ActivityOrderSelector;
        public static Func<SourceGroupList, IEnumerable<int>> GroupIdsSelector;
        public static Func<SourceGroup, bool> GroupIncludedPredicate;
        public static Func<SourceGroup, int> GroupOrderSelector;
        public static Func<SourceTimeline, int> TimelineOrderSelector;
        public static Func<SourceTimeline, int> TimelineThenOrderSelector;

        internal SourceTimeline SelectTimeline(SourceTimeline timeline)
        {
            return timeline;
        }

        internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> timelines)
        {
            return timelines.Item3;
        }

        internal int GetViewTimelineKey(Tuple<SourceTimeline, Timeline, ViewTimeline> timelines)
        {
            return timelines.Item3.TimelineId;
        }

        internal int GetChangeOrder(Change change)
        {
            return change.Order;
        }

        /// <summary>
        /// GetChangeOrder, GetChangeTimestamp and GetChangeSequence all return Order, so sorting by
        /// any of them gives the same sequence.
        /// </summary>
        internal int GetChangeTimestamp(Change change)
        {
            return change.Order;
        }

        internal int GetChangeSequence(Change change)
        {
            return change.Order;
        }

        /// <summary>
        /// Only a null Url counts as missing; an empty Url counts as present.
        /// </summary>
        internal bool IsSettingsMissing(SettingsServerDto settings)
        {
            return settings.Url == null;
        }

        internal int GetFolderKey(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int GetGroupKey(SourceGroup group)
        {
            return group.GroupId;
        }

        /// <summary>
        /// Intended as a filter before GetGroupNullableKey, which reads FolderId.Value.
        /// </summary>
        internal bool HasGroupValue(SourceGroup group)
        {
            return group.FolderId.HasValue;
        }

        internal int GetGroupNullableKey(SourceGroup group)
        {
            // Throws InvalidOperationException when FolderId is null, so callers must first
            // exclude those groups, for example with HasGroupValue.
            return group.FolderId.Value;
        }

        /// <summary>
        /// The sort, path and depth keys all return FolderId, the same as GetFolderKey.
        /// </summary>
        internal int GetFolderSortKey(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int GetFolderPathKey(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int GetFolderDepthKey(SourceFolder folder)
        {
            return folder.FolderId;
        }
    }
}
