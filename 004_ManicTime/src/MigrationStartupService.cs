/*
 * Copies data from a source database, opened from a configured path and password, into the target
 * SQLite database, whose path comes from the "ManicTimeDbFilePath" global setting and which opens
 * with the same password. ReadTimelinesAsync creates one view timeline per source timeline and
 * records each in the shared MigrationInfo map keyed by source timeline id. It pairs each with a
 * fresh Timeline whose change log uses the same key. The other Async methods either delegate
 * directly or start a struct state machine and return its Task. ClearStagingAsync deletes
 * ViewTimeline documents, and the two Apply methods fold source tag data into a DynamicSettings
 * value passed by reference.
 */
using System.Linq;

internal partial class MigrationStartupService
    : Finkit.ManicTime.Shared.StartupServices.IStartupService
{
    /// <summary>
    /// Creates the view timelines that ReadTimelinesAsync maps source timelines onto.
    /// </summary>
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.TargetCoreDatabase targetCoreDatabase;
    private readonly Finkit.ManicTime.Shared.DeviceInformation.IDeviceInfoReader deviceInfoReader;
    private readonly Shared.Storage.Databases.Sql.ISqlDatabase sqlDatabase;
    private readonly Shared.Storage.Timelines.ITimelineService timelineService;
    private readonly Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey.IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase;
    private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.ProgressReport progressReport;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics.StatisticsDatabase statisticsDatabase;
    private readonly Shared.Storage.Timesheets.TimesheetDatabase timesheetDatabase;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag.LastActiveTagDatabase lastActiveTagDatabase;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch.RecentSearchesDatabase recentSearchesDatabase;
    private readonly Shared.Storage.QuickBooksSettings.QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly Shared.Storage.AppSettings.SettingsDatabase settingsDatabase;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagCombinationListDatabase tagCombinationListDatabase;
    private readonly IStringProtector stringProtector;
    private readonly ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceDatabaseReader sourceDatabaseReader;
    /// <summary>
    /// Percentage constant kept as a double so it compares directly with fractional progress
    /// values.
    /// </summary>
    private const double ProgressThreshold = 95.0;

    public MigrationStartupService(
        ManicTime.Client.Win.Migrator.Commands.Migrate.MigrateConfiguration config,
        Shared.Storage.Sqlite.SqliteSqlDatabaseProvider databaseProvider,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.TargetCoreDatabase targetCoreDatabase,
        Finkit.ManicTime.Shared.DeviceInformation.IDeviceInfoReader deviceInfoReader,
        Shared.Storage.Timelines.ITimelineService timelineService,
        Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey.IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase,
        Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings,
        ManicTime.Client.Win.Migrator.Commands.Migrate.ProgressReport progressReport,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics.StatisticsDatabase statisticsDatabase,
        Shared.Storage.Timesheets.TimesheetDatabase timesheetDatabase,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag.LastActiveTagDatabase lastActiveTagDatabase,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch.RecentSearchesDatabase recentSearchesDatabase,
        Shared.Storage.QuickBooksSettings.QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        Shared.Storage.AppSettings.SettingsDatabase settingsDatabase,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagSourceInstanceDatabase tagSourceInstanceDatabase,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagCombinationListDatabase tagCombinationListDatabase,
        IStringProtector stringProtector
        )
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.globalAppSettings = globalAppSettings;
        this.changeLogEntityKeyIndexDatabase = changeLogEntityKeyIndexDatabase;
        // The target database is built here rather than injected. It takes its file path from the
        // global settings snapshot and reuses the source's password from the configuration. The
        // third settings argument is left null.
        this.sqlDatabase = databaseProvider.GetSqlDatabase(
            new Shared.Storage.Sqlite.SqliteDatabaseSettings(
                Finkit.ManicTime.Shared.AppSettings.GlobalAppSettingsSnapshotExtensions.Get<string>(
                    globalAppSettings.Snapshot,
                    "ManicTimeDbFilePath"
                    ),
                config.DatabasePassword,
                null
                )
            );
        this.timelineService = timelineService;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;

        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;

        this.stringProtector = stringProtector;

        // The source reader uses the same configured password as the target database above.
        this.sourceDatabaseReader = new ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceDatabaseReader(
            config.SourceDatabasePath,
            config.DatabasePassword
            );
    }


    /// <summary>
    /// Returns one (source, target Timeline, ViewTimeline) triple per source timeline that got a
    /// view timeline, in the order SortTimelines yields them. As a side effect it fills
    /// migrationInfo.SourceTimelineIdToTargetTimelineMap, so later steps that take migrationInfo
    /// can look up targets by source id.
    /// </summary>
    private async System.Threading.Tasks.Task<System.Tuple<ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceTimeline, Shared.Storage.Timelines.Timeline, ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.ViewTimeline>[]>
    ReadTimelinesAsync(
            ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo migrationInfo,
            System.Threading.CancellationToken cancellationToken
            )
    {
        var timelines = new System.Collections.Generic.List<System.Tuple<ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceTimeline, Shared.Storage.Timelines.Timeline, ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.ViewTimeline>>();
        // All view timelines are created in one transaction. Commit runs only after every source
        // timeline is processed, so an exception or cancellation partway through leaves nothing
        // committed.
        using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            foreach (var sourceTimeline in SortTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)))
            {
                // Falls back to the numeric id when the source has no key. For example, a timeline
                // with a null TimelineKey and TimelineId 7 gets the key "7".
                var timelineKey = sourceTimeline.TimelineKey?.ToString() ?? sourceTimeline.TimelineId.ToString();
                var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, timelineKey, migrationInfo, cancellationToken)
                    .ConfigureAwait(false);
                // A null result drops the timeline entirely. It is added neither to the id map nor
                // to the returned array.
                if (viewTimeline == null)
                    continue;
                // The indexer assignment overwrites, so if two source timelines shared an id, the
                // later one would win.
                migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.TimelineId] = viewTimeline;
                // The change log key matches the key the view timeline was created with, which
                // ties the two together.
                var timeline = new Shared.Storage.Timelines.Timeline { ChangeLog = new Shared.Storage.Timelines.ChangeLogs.ChangeLog(timelineKey) };
                timelines.Add(System.Tuple.Create(sourceTimeline, timeline, viewTimeline));
            }
            transaction.Commit();
        }
        return timelines.ToArray();
    }

    /// <summary>
    /// Only reorders its arguments for ReadChangeLog; it adds no awaiting or error handling of its
    /// own.
    /// </summary>
    private System.Threading.Tasks.Task<System.Tuple<Shared.Storage.Timelines.ChangeLogs.ChangeLog, Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey.EntityKeyItem[]>>
    ReadChangeLogAsync(
        Shared.Storage.Databases.IDatabaseTransaction transaction,
        ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceTimeline timeline,
        Shared.Storage.Timelines.Timeline targetTimeline,
        int activityCount,
        int batchCount,
        System.Collections.Generic.Dictionary<int, int> activityIdMap,
        System.Threading.CancellationToken cancellationToken
        )
    {
        return ReadChangeLog(targetTimeline, transaction, cancellationToken, activityCount, batchCount, timeline, activityIdMap);
    }

    private System.Threading.Tasks.Task
    MigrateActivityAsync(
        ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo migrationInfo,
        System.Threading.CancellationToken cancellationToken
        )
    {
        return MigrateActivity(migrationInfo, cancellationToken);
    }

    /// <summary>
    /// Removes every row in Documents whose Type is "ViewTimeline". nameof yields the simple type
    /// name, not the namespace-qualified one.
    /// </summary>
    private async System.Threading.Tasks.Task
    ClearStagingAsync(
        System.Threading.CancellationToken cancellationToken
        )
    {
        using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            // The type name is passed as a query parameter rather than concatenated into the SQL
            // text.
            await transaction.ExecuteNonQueryAsync("DELETE FROM Documents WHERE Type = @Type",
                new[] { Shared.Storage.Databases.DbQueryParameter.Create("Type", nameof(ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.ViewTimeline)) }, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
        }
    }

    private System.Threading.Tasks.Task
    MigrateTimelinesAsync(
        ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo migrationInfo,
        System.Threading.CancellationToken cancellationToken
        )
    {
        return MigrateTimelines(migrationInfo, cancellationToken);
    }

    private System.Threading.Tasks.Task
    MigrateActiveTagAsync(
        System.Threading.CancellationToken cancellationToken
        )
    {
        return MigrateActiveTag(cancellationToken);
    }

    private System.Threading.Tasks.Task
    MigrateChangeLogsAsync(
        ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo migrationInfo,
        System.Threading.CancellationToken cancellationToken
        )
    {
        // Builds the state machine by hand. State -1 marks it as not yet started. Start runs it
        // synchronously up to its first incomplete await, and the returned Task is read from the
        // builder held inside the struct, which Start advances by reference.
        var stateMachine = default(MigrateChangeLogsStateMachine);
        stateMachine.Owner = this;
        stateMachine.Info = migrationInfo;
        stateMachine.Cancellation = cancellationToken;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
        stateMachine.State = -1;
        var builder = stateMachine.Builder;
        builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }

    private System.Threading.Tasks.Task
    FinalizeAsync(
        System.Threading.CancellationToken cancellationToken
        )
    {
        // Same start-up sequence as MigrateChangeLogsAsync, but with no MigrationInfo, only the
        // owner and the cancellation token.
        var stateMachine = default(FinalizeStateMachine);
        stateMachine.Owner = this;
        stateMachine.Cancellation = cancellationToken;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
        stateMachine.State = -1;
        var builder = stateMachine.Builder;
        builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }

    private System.Threading.Tasks.Task
    MigrateDynamicSettingsAsync(
        ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo migrationInfo,
        System.Threading.CancellationToken cancellationToken
        )
    {
        // Same start-up sequence again. Here the MigrationInfo is stored in a field named
        // Migration rather than Info.
        var stateMachine = default(MigrateDynamicSettingsStateMachine);
        stateMachine.Owner = this;
        stateMachine.Migration = migrationInfo;
        stateMachine.Cancellation = cancellationToken;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
        stateMachine.State = -1;
        var builder = stateMachine.Builder;
        builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }

    /// <summary>
    /// Reads tag shortcuts from the source and stores them under "TagShortcuts". Set's result is
    /// assigned back, so the caller's settings variable is replaced with the returned value. If the
    /// source yields no shortcuts, the settings are left untouched.
    /// </summary>
    private void
    ApplyTagShortcuts(
        ref Finkit.ManicTime.Shared.DynamicSettings settings,
        System.Threading.CancellationToken cancellationToken
        )
    {
        // The scope named "Config" stays open for the whole read-and-set and is disposed when the
        // block exits, including on an exception.
        using (ManicTime.Client.Win.Migrator.OperationScope.Start("Config", null))
        {
            var tagShortcuts = ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts.TagShortcutHelper.Read(
                this.sourceDatabaseReader,
                cancellationToken
                );

            // An empty collection is treated the same as having nothing to migrate, so no empty
            // "TagShortcuts" entry is written.
            if (tagShortcuts.Any())
            {
                settings = settings.Set("TagShortcuts", tagShortcuts);
            }
        }
    }

    /// <summary>
    /// Reads pinned tags from the source and stores them under "PinnedTags", replacing the caller's
    /// settings value through the ref parameter.
    /// </summary>
    private void
    ApplyPinnedTags(
        ref Finkit.ManicTime.Shared.DynamicSettings settings,
        System.Threading.CancellationToken cancellationToken
        )
    {
        using (ManicTime.Client.Win.Migrator.OperationScope.Start("PinnedTags", null))
        {
            var pinnedTags = ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags.PinnedTagHelper.Read(
                this.sourceDatabaseReader,
                cancellationToken
                );

            // Unlike ApplyTagShortcuts, this checks only for null. An empty but non-null result is
            // still written to "PinnedTags".
            if (pinnedTags != null)
            {
                settings = settings.Set("PinnedTags", pinnedTags);
            }
        }
    }
}
