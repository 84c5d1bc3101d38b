/*
 * Copies activity data from the source reader into the target stores as one stage of the
 * migration. MigrateActivity awaits its steps strictly in turn: change logs, statistics groups,
 * last active tags, timelines, then finalization. A failure or cancellation in one step therefore
 * stops every later step. Each step shows a console step entry and writes an application log line.
 */
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Finkit.ManicTime.Shared.StartupServices;

internal partial class MigrationStartupService : IStartupService
{
    private async Task MigrateActivity(MigrationInfo migrationInfo, CancellationToken stopping)
    {
        await MigrateChangeLogsAsync(migrationInfo, stopping).ConfigureAwait(false);
        await MigrateStatisticsGroups(stopping).ConfigureAwait(false);
        await MigrateActiveTag(stopping).ConfigureAwait(false);
        await MigrateTimelines(migrationInfo, stopping).ConfigureAwait(false);
        // Finalization comes last, after every data step has completed.
        await FinalizeAsync(stopping).ConfigureAwait(false);
    }

    private async Task MigrateStatisticsGroups(CancellationToken stopping)
    {
        // The using block disposes the console step entry when the step ends, including when an
        // exception or cancellation leaves it early.
        using (ConsoleEntry.WriteStep("Migrating Statistics groups", null))
        {
            Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Migrating statistics groups");
            var statisticsGroups = sourceDatabaseReader.GetStatisticsGroups(stopping);
            // Groups are saved one at a time, each awaited before the next. An empty sequence
            // writes nothing, but the step is still shown.
            foreach (var statisticsGroup in statisticsGroups)
            {
                await statisticsDatabase.SaveAsync(statisticsGroup, stopping).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateTimelines(MigrationInfo migrationInfo, CancellationToken stopping)
    {
        using (ConsoleEntry.WriteStep("Migrating Timelines", null))
        {
            Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Migrating timelines");
            var timelines = sourceDatabaseReader.GetTimesheets(stopping);
            // Each source timesheet is added to the target as a user timeline, in the order the
            // reader returns them.
            foreach (var timeline in timelines)
            {
                await timesheetDatabase.AddUserTimeline(timeline, stopping).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateActiveTag(CancellationToken stopping)
    {
        using (ConsoleEntry.WriteStep("Migrating Last activity tag", null))
        {
            Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Migrating last activity tag");

            var lastActiveTagController = sourceDatabaseReader.GetLastActiveTagController(stopping);
            // Each of the four values read here is optional. When the reader returns null, no
            // update call is made for that value.
            if (lastActiveTagController != null) await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTagController, stopping).ConfigureAwait(false);

            var lastActiveTagStopwatch = sourceDatabaseReader.GetLastStopwatchTag(stopping);
            if (lastActiveTagStopwatch != null)
            {
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastActiveTagStopwatch, stopping).ConfigureAwait(false);
            }

            var lastTimerDurations = sourceDatabaseReader.GetLastTimerDurations(stopping);
            if (lastTimerDurations != null)
            {
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastTimerDurations, stopping).ConfigureAwait(false);
            }

            var lastPomodoroTag = sourceDatabaseReader.GetLastPomodoroTag(stopping);
            if (lastPomodoroTag != null)
            {
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastPomodoroTag, stopping).ConfigureAwait(false);
            }
        }
    }
}
