using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Finkit.ManicTime.Shared.StartupServices;

internal partial class MigrationStartupService : IStartupService
{
    private async Task MigrateActivity(MigrationInfo migrationInfo, CancellationToken stopping)
    {
        await MigrateChangeLogs(migrationInfo, stopping).ConfigureAwait(false);
        await MigrateStatisticsGroups(stopping).ConfigureAwait(false);
        await MigrateActiveTag(stopping).ConfigureAwait(false);
        await MigrateTimelines(migrationInfo, stopping).ConfigureAwait(false);
        await FinalizeMigration(stopping).ConfigureAwait(false);
    }

    private async Task MigrateStatisticsGroups(CancellationToken stopping)
    {
        using (ConsoleEntry.BeginDefault("Migrating Statistics groups"))
        {
            ErrorLogger.Info(LogMessage.Create("Migrating statistics groups"));
            var statisticsGroups = sourceDatabaseReader.StatisticsGroups(stopping);
            foreach (var statisticsGroup in statisticsGroups)
            {
                await statisticsDatabase.AddGroup(statisticsGroup, stopping).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateTimelines(MigrationInfo migrationInfo, CancellationToken stopping)
    {
        using (ConsoleEntry.BeginDefault("Migrating Timelines"))
        {
            ErrorLogger.Info(LogMessage.Create("Migrating timelines"));
            var timelines = sourceDatabaseReader.Timelines(migrationInfo, stopping);
            foreach (var timeline in timelines)
            {
                await timesheetDatabase.AddUserTimeline(timeline, stopping).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateActiveTag(CancellationToken stopping)
    {
        using (ConsoleEntry.BeginDefault("Migrating Last activity tag"))
        {
            ErrorLogger.Info(LogMessage.Create("Migrating last activity tag"));

            var lastActiveTagController = sourceDatabaseReader.ActiveTagController(stopping);
            if (lastActiveTagController != null) await lastActiveTagDatabase.AddActiveTag(lastActiveTagController, stopping).ConfigureAwait(false);

            var lastActiveTagStopwatch = sourceDatabaseReader.LastActiveTagStopwatch(stopping);
            if (lastActiveTagStopwatch != null)
            {
                await lastActiveTagDatabase.AddStopwatch(lastActiveTagStopwatch, stopping).ConfigureAwait(false);
            }

            var lastTimerDurations = sourceDatabaseReader.LastTimerDurations(stopping);
            if (lastTimerDurations != null)
            {
                await lastActiveTagDatabase.AddLastTimerDurations(lastTimerDurations, stopping).ConfigureAwait(false);
            }

            var lastPomodoroTag = sourceDatabaseReader.ActivePomodoroTag(stopping);
            if (lastPomodoroTag != null)
            {
                await lastActiveTagDatabase.AddLastPomodoro(lastPomodoroTag, stopping).ConfigureAwait(false);
            }
        }
    }
}
