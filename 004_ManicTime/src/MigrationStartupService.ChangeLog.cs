/*
 * Migrates one source timeline into a target SQL change log inside the caller's transaction, and
 * returns the resulting change log plus the entity keys it collected. Changes are read in three
 * stages: required entity changes, then folder changes, then activities in batches. The id maps
 * and sequence markers are threaded through all three stages so later stages continue where
 * earlier ones stopped. Each change goes through one callback that records used tag ids and entity
 * keys. Writing runs on a background task that overlaps with building the next batch, and after
 * the last write the suggestion rules and the change log's sequence range are updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService
{
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> ReadChangeLog(Timeline timeline, IDatabaseTransaction transaction, CancellationToken cancellationToken, int activityCount, int batchCount, SourceTimeline sourceTimeline, Dictionary<int, int> activityIdMap)
    {
        using (ManicTime.Client.Win.Migrator.OperationScope.Start("Migrate database", null))
        {
            Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteInfo("Database import size: " + ConsoleEntry.FormatBytesValue(timeline.Path.GetFileSize()));
            // With no activities the method returns null before attaching a change log, so nothing
            // is written and callers must handle a null result.
            if (activityCount == 0)
            {
                return null;
            }

            // The multiplication happens before the division, so integer truncation is applied
            // only once.
            var progress = progressReport.GetReporter(activityCount, ResourceValues.GetInt(3) * activityCount / batchCount);
            var changeLog = await SqlChangeLog.Attach(targetCoreDatabase, transaction, timeline.ChangeLog, cancellationToken).ConfigureAwait(false);

            var folderIdMap = new Dictionary<int, int>();
            var groupIdMap = new Dictionary<int, int>();
            var groupListIdMap = new Dictionary<int, int>();
            var textById = new Dictionary<int, string>();
            // Group keys match case-insensitively, while group list keys below use the default
            // case-sensitive comparer.
            var groupIdsByKey = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var groupListIdsByKey = new Dictionary<string, int>();
            var usedTagIds = new HashSet<int>();
            var entityKeys = new List<EntityKeyItem>();
            // Stays 0 unless suggestion rule migration returns a higher id, and the rule sequence
            // is only stored when it is above 0.
            var lastSuggestionRuleId = 0;

            Action<Change> changeCallback = change => RegisterChange(change, usedTagIds, entityKeys);

            var requiredEntityChanges = ReadChangeLogs(sourceTimeline.Database, timeline.Schema, folderIdMap, groupIdMap, textById, groupIdsByKey, cancellationToken);

            // An empty list gives null first and last sequences and a max id of 0; the max is
            // taken over Id, not Sequence.
            var firstSequence = requiredEntityChanges.FirstOrDefault()?.Sequence;
            var lastSequence = requiredEntityChanges.LastOrDefault()?.Sequence;
            var maxSequence = requiredEntityChanges.Any() ? requiredEntityChanges.Max(s => s.Id) : 0;
            requiredEntityChanges.Each(changeCallback);

            // The current last sequence and max id are passed in so folder changes continue after
            // the required entity changes.
            var folderChanges = ReadFolderChanges(sourceTimeline.Database, sourceTimeline.TimelineId, folderIdMap, lastSequence, maxSequence, cancellationToken);

            // The first sequence keeps the earlier stage's value when one exists, while the last
            // sequence and max id move to the folder stage when it has changes.
            firstSequence = firstSequence ?? folderChanges.FirstOrDefault()?.Sequence;
            lastSequence = folderChanges.LastOrDefault()?.Sequence ?? lastSequence;
            maxSequence = folderChanges.Any() ? folderChanges.Max(s => s.Id) : maxSequence;
            folderChanges.Each(changeCallback);

            Func<Task> writeChanges = () => WriteChanges(transaction, changeLog, progress, cancellationToken);

            var activitiesScope = ManicTime.Client.Win.Migrator.OperationScope.Start("Migrate activities", null);
            Task writeTask = null;
            try
            {
                foreach (var batch in sourceDatabaseReader.GetActivities(sourceTimeline.TimelineId, cancellationToken).Batch(ResourceValues.GetInt(17)))
                {
                    // The activities scope is closed when a batch arrives and reopened after the
                    // write is scheduled, so it only times the wait for the next batch.
                    activitiesScope.Dispose();
                    activitiesScope = null;
                    using (ManicTime.Client.Win.Migrator.OperationScope.Start("Migrate batch", null))
                    {
                        var migratedChanges = BuildChanges(sourceTimeline.Database, timeline.Schema, batch, folderIdMap, groupIdMap, groupListIdMap, textById, groupIdsByKey, groupListIdsByKey, activityIdMap, lastSequence, maxSequence, cancellationToken);

                        // Only the very first produced change sets the first sequence; every batch
                        // moves the last sequence and max id forward.
                        firstSequence = firstSequence ?? RandomSequence.Create(migratedChanges.First());
                        lastSequence = RandomSequence.Create(migratedChanges.Last());
                        maxSequence = migratedChanges.Max(s => s.Id);
                        migratedChanges.Each(changeCallback);
                    }

                    using (ManicTime.Client.Win.Migrator.OperationScope.Start("Write changes", null))
                    {
                        // Awaiting the previous write here keeps at most one write task running at
                        // a time.
                        if (writeTask != null)
                        {
                            await writeTask.ConfigureAwait(false);
                        }
                    }

                    // If the token is already cancelled, the task never starts and awaiting it
                    // throws.
                    writeTask = Task.Run(writeChanges, cancellationToken);
                    activitiesScope = ManicTime.Client.Win.Migrator.OperationScope.Start("Migrate activities", null);
                }
            }
            finally
            {
                // Disposes whichever activities scope is still open, including after an exception.
                activitiesScope?.Dispose();
            }

            // The last batch's write must finish before suggestion rules are migrated and the
            // change log range is updated.
            using (ManicTime.Client.Win.Migrator.OperationScope.Start("Write changes", null))
            {
                if (writeTask != null)
                {
                    await writeTask.ConfigureAwait(false);
                }
            }

            using (ManicTime.Client.Win.Migrator.OperationScope.Start("Migrate suggestion rules", null))
            {
                // Passes the tag ids gathered from every registered change.
                var migration = await MigrateSuggestionRules(transaction, usedTagIds, lastSuggestionRuleId, changeLog.Database, changeLog.ChangeLog.Name, true, cancellationToken).ConfigureAwait(false);
                lastSuggestionRuleId = migration.Item1;
            }

            // Reports the full activity count so progress ends complete.
            progress(activityCount);

            // Skipped when no stage produced a change, which leaves the attached change log
            // unchanged.
            if (firstSequence != null)
            {
                var updatedChangeLog = new SqlChangeLog(changeLog.ChangeLog.WithSequenceRange(firstSequence, lastSequence, null).WithLastChangeId(maxSequence), changeLog.Database);
                changeLog = await SqlChangeLog.Update(targetCoreDatabase, transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
            }

            if (lastSuggestionRuleId > 0)
            {
                // The sequence name is derived from the change log name, so each change log has
                // its own suggestion rule counter.
                await targetCoreDatabase.SetSequenceAsync(transaction, "SuggestionRules." + changeLog.ChangeLog.Name + ".Sequence", lastSuggestionRuleId, cancellationToken).ConfigureAwait(false);
            }

            return Tuple.Create<ChangeLog, EntityKeyItem[]>(changeLog.ChangeLog, entityKeys.ToArray());
        }
    }
}
