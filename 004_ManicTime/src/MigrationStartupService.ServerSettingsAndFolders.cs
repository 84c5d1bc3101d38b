/*
 * Reads server share settings and timeline data from the source database and turns them into
 * client settings and change sets for the target. ApplySourceVersion and MigrateSettings take the
 * DynamicSettings by ref and assign the result of each Set call back to it, so the caller receives
 * the updated settings. ReadChangeLogs chooses its work by change log id: document timelines
 * migrate two required folders, computer usage timelines migrate four required groups and their
 * folders, and any other id yields no changes. ReadFolderChanges migrates a data source's folders
 * that are not yet in folderIdMap. Each step runs inside a console step entry.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Records the source's server timeline share id under a migration-specific settings key;
    /// without a usable id the settings are left as they were.
    /// </summary>
    private void ApplySourceVersion(ref DynamicSettings clientSettings,
                                    CancellationToken ct)
    {
        using (ConsoleEntry.WriteStep("Loading timeline share settings", null))
        {
            var timelineShareId = sourceDatabaseReader.TryGetServerTimelineShareId(ct);
            // A null id means no share id was found, and an id of zero is handled the same way, so
            // neither writes a setting.
            if (timelineShareId == null)
                return;

            if (timelineShareId == 0)
                return;

            clientSettings = clientSettings.Set("MainServerMigrationTimelineShareId", timelineShareId);
        }
    }

    private void MigrateSettings(MigrationInfo migrationInfo,
                                 ref DynamicSettings clientSettings,
                                 CancellationToken ct)
    {
        using (ConsoleEntry.WriteStep("Updating timeline share references", null))
        {
            // The result pairs a timeline share id with the collection of migrated share settings;
            // both are unpacked below.
            var timelineShare = ServerSettingsMigration.MigrateServerSettings(sourceDatabaseReader,
                                                                    stringProtector,
                                                                    migrationInfo,
                                                                    ct);
            var timelineShareId = timelineShare.Item1;
            var timelineSettings = timelineShare.Item2;
            // With no share settings, neither the primary server nor any client setting is
            // changed.
            if (!timelineSettings.Any())
                return;

            migrationInfo.SetPrimaryServer(timelineShareId);

            // At least one entry must carry the target's username, otherwise First throws
            // InvalidOperationException and no main share is stored.
            var timelineShareWithSameUsername = timelineSettings.First(e => e.Username == migrationInfo.Target.Username);

            clientSettings = clientSettings.Set("MainServerTimelineShareId", timelineShareWithSameUsername);
            // The matched entry is removed with Except, so the remaining shares become the other
            // shares; for example three shares with one matching the target give one main share
            // and two others.
            timelineSettings = timelineSettings.Except(new[] {timelineShareWithSameUsername }).ToArray();
            clientSettings = clientSettings.Set("MainServerOtherTimelineShares", timelineSettings);
        }
    }

    /// <summary>
    /// Builds the change set for one timeline's change log; the id maps are passed through to the
    /// migrate helpers, which receive everything they need from here.
    /// </summary>
    private Change[] ReadChangeLogs(string changeLogId,
                                    ChangeLogSchema changeLogSchema,
                                    Dictionary<int, int> folderIdMap,
                                    Dictionary<int, int> groupIdMap,
                                    Dictionary<int, string> textById,
                                    Dictionary<string, int> groupIdsByKey,
                                    CancellationToken ct)
    {
        using (ConsoleEntry.WriteStep("Generating change set for timeline", null))
        {
            if (changeLogId == ChangeLogSchemas.Document.Id.ToString())
            {
                // Only the web sites and files folders are migrated, in that order; the lookups
                // below convert each display key back to its key hash and use it as a FolderId, so
                // source folders are found by that hash.
                var wantedFolders = new[]
                {
                    DocumentFolderKeys.GetDisplayKeyFromKeyHash(DocumentFolderKeys.WebSites),
                    DocumentFolderKeys.GetDisplayKeyFromKeyHash(DocumentFolderKeys.Files),
                };

                var sourceFolders = sourceDatabaseReader.GetFolders(wantedFolders, ct)
                                                        .ToDictionary(e => e.FolderId);

                var wrongFolders = wantedFolders.Where(e => !sourceFolders.ContainsKey(DocumentFolderKeys.GetKeyHashFromDisplayKey(e)))
                                                .Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash)
                                                .ToArray();

                // Any required folder absent from the source aborts with ArgumentException naming
                // the missing keys, before any change is produced.
                if (wrongFolders.Any())
                    throw new ArgumentException(String.Concat("Document timeline doesn't contain one of the required folders - ",
                                                              String.Join(", ", wrongFolders), " are currently missing in the source timeline database."));
                var changes = new List<Change>();
                // The random sequence starts unset and the position at zero; both are passed by
                // ref, so each folder's migration continues from the values left by the previous
                // one.
                RandomSequence randomSequence = null;
                var startingPosition = 0;
                foreach (var folder in wantedFolders.Select(e => sourceFolders[DocumentFolderKeys.GetKeyHashFromDisplayKey(e)]))
                {
                    TryMigrateFolder(changeLogId,
                                     folder.FolderId,
                                     folderIdMap,
                                     sourceFolders,
                                     changes,
                                     ref randomSequence,
                                     ref startingPosition);
                }

                return changes.ToArray();
            }

            if (changeLogId == ChangeLogSchemas.ComputerUsage.Id.ToString())
            {
                // The four computer usage groups are active, away, session locked and power off,
                // processed later in this order.
                var wantedGroups = new[]
                {
                    ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.Active), 
                    ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.Away),
                    ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.SessionLocked),
                    ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.PowerOff)
                };
                var sourceGroups = sourceDatabaseReader.GetGroups(wantedGroups, ct).ToDictionary(e => e.GroupId);
                var wrongGroups = wantedGroups.Where(e => !sourceGroups.ContainsKey(ComputerUsageKeys.GetKeyHashFromDisplayKey(e)))
                                                .Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash)
                                                .ToArray();

                // Missing groups abort the same way as missing document folders, listing every
                // absent key in the message.
                if (wrongGroups.Any())
                    throw new ArgumentException(String.Concat("Computer usage timeline doesn't contain one of the required groups - ",
                                                              String.Join(", ", wrongGroups), " are currently missing in the source timeline database."));

                var changes = new List<Change>();
                RandomSequence randomSequence = null;
                var startingPosition = 0;

                // Collects the distinct folder ids that the wanted groups belong to, so a folder
                // shared by several groups is read once.
                var sourceFolderIdsInGroups = sourceGroups.Values
                                                          .Where(e => wantedGroups.Contains(ComputerUsageKeys.GetDisplayKeyFromKeyHash(e.GroupKey)))
                                                          .Select(e => (int)e.FolderId)
                                                          .Distinct();
                // Folders already present in folderIdMap are skipped, so only unmapped folders are
                // read from the source.
                var sourceFoldersInGroups = sourceFolderIdsInGroups.Where(e => !folderIdMap.ContainsKey(e)).ToArray();

                var sourceFolders = new Dictionary<int, ManicTime.Client.Win.Migrator.Commands.Migrate.Source.SourceFolder>();
                // When every group folder is already mapped, no query is made and the helper
                // receives an empty folder dictionary.
                if (sourceFoldersInGroups.Any())
                {
                    sourceFolders.AddRange(sourceDatabaseReader.GetFolders(sourceFoldersInGroups, ct).ToDictionary(e => e.FolderId));
                }

                foreach (var group in wantedGroups.Select(e => sourceGroups[ComputerUsageKeys.GetKeyHashFromDisplayKey(e)]))
                {
                    TryMigrateSourceGroup(changeLogId,
                                          changeLogSchema,
                                          group.GroupId,
                                          folderIdMap,
                                          groupIdMap,
                                          textById,
                                          sourceGroups,
                                          sourceFolders,
                                          changes,
                                          groupIdsByKey,
                                          ref randomSequence,
                                          ref startingPosition);
                }
                
                return changes.ToArray();
            }

            // Change logs other than document and computer usage produce an empty change set.
            return new Change[0];
        }
    }

    /// <summary>
    /// The random sequence and starting position arrive by value, so the ref updates made by the
    /// loop stay local and do not reach the caller.
    /// </summary>
    private Change[] ReadFolderChanges(string changeLogId,
                                       int dataSourceId,
                                       Dictionary<int, int> folderIdMap,
                                       RandomSequence randomSequence,
                                       int startingPosition,
                                       CancellationToken ct)
    {
        using (ConsoleEntry.WriteStep("Generating change set for folders", null))
        {
            var sourceFolders = sourceDatabaseReader.GetFolders(dataSourceId, ct).ToArray();
            // Allowed folders are the distinct ids not yet mapped; if none remain, an empty change
            // set is returned without calling the helper.
            var allowedFolderIds = sourceFolders.Select(e => e.FolderId)
                                                .Distinct()
                                                .Where(e => !folderIdMap.ContainsKey(e))
                                                .ToArray();
            if (!allowedFolderIds.Any())
                return new Change[0];

            var changes = new List<Change>();
            // Every source folder is visited, but the helper only sees a dictionary of allowed
            // folders, rebuilt on each pass; with folders 1, 2 and 3 where 2 is mapped, the
            // dictionary holds 1 and 3 and the helper is still called three times.
            foreach (var folder in sourceFolders)
            {
                TryMigrateFolder(changeLogId,
                                 folder.FolderId,
                                 folderIdMap,
                                 sourceFolders.Where(e => allowedFolderIds.Contains(e.FolderId))
                                              .ToDictionary(e => e.FolderId),
                                 changes,
                                 ref randomSequence,
                                 ref startingPosition);
            }

            return changes.ToArray();
        }
    }
}
