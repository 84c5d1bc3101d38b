/*
 * Reads a SQL Server Compact database, opened with a path and password, and maps its tables and
 * its JSON-valued Setting rows into Source* objects for a migration. Every query method opens its
 * own connection under an OperationScope, checks the cancellation token once the connection is
 * open, runs one query and maps each row, turning NULL columns into null. Most methods are
 * iterators, so their connection opens only on the first MoveNext and is released when enumeration
 * finishes or the enumerator is disposed. GetTimelines first drains GetGroups and two GetFolders
 * overloads to build lookups, then drops timelines whose last folder is not an imported folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using Newtonsoft.Json;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using System.Data.SqlServerCe;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Built once by the constructor and readonly, so one reader stays bound to the same
        /// database file and password for its whole lifetime; no connection is kept between calls,
        /// and each method call or enumeration opens a fresh one.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Only the connection string is prepared here. No query in this class runs until one of
        /// its methods is called, so AssertPassword is the call that tries the path and password up
        /// front.
        /// </summary>
        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // Path and password are not stored separately; anything that needs them later has to
            // work from this combined string.
            this.connectionString = SdfConnectionStringBuilder.Build(databasePath, databasePassword);
        }

        /// <summary>
        /// Runs eagerly, unlike the iterators below: the connection is opened and disposed within
        /// this call. Returns null when the scalar read gives null; otherwise the Value text is
        /// parsed as JSON into SourceDatabaseSettings with the shared Json.Settings, and text that
        /// is not valid JSON for that type makes Newtonsoft.Json throw out of this method.
        /// </summary>
        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            // The using blocks unwind innermost first, so the connection is disposed before the
            // scope ends and the time spent opening it counts inside the scope.
            using (OperationScope.Start("GetDatabaseSettings", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    // Checked only after the connection is open, so a cancellation that arrives
                    // while opening is noticed here and ends the method with
                    // OperationCanceledException before any query runs. Every other method repeats
                    // this same check at the same point and nowhere else, so a long row loop is
                    // not interrupted by cancellation.
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = "SELECT Value FROM Setting WHERE Name = 'DatabaseSettings'";
                    var json = connection.ExecuteScalar<string>(query);
                    if (json == null)
                        return null;

                    var settings = JsonConvert.DeserializeObject<SourceDatabaseSettings>(json, Json.Settings);
                    return settings;
                }
            }
        }

        /// <summary>
        /// Yields every Timeline row except those whose LastFolderId points to a folder that is not
        /// in the imported-folder set from GetFolders(string[]). Because this is an iterator, the
        /// lookup passes and the timeline query all run on the first MoveNext, not when the method
        /// is called. Each lookup pass drains its own connection before the next begins, so only
        /// one connection is open at a time until the timeline reader, which then stays open while
        /// the caller consumes rows.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            // GroupId to GroupKey for all groups. Passing null to GetGroups(int[]) means no WHERE
            // clause and no import filter, so every group row, deleted or not, is included; a
            // repeated GroupId would overwrite the earlier key rather than throw.
            var groupsLookup = new Dictionary<int, string>();
            foreach (var group in this.GetGroups((int[])null, cancellationToken))
                groupsLookup[group.GroupId] = group.GroupKey;

            // FolderId to FolderKey for every folder in the database, through the same
            // null-means-all overload, whether or not the folder was imported.
            var folderIdLookup = new Dictionary<int, string>();
            foreach (var folder in this.GetFolders((int[])null, cancellationToken))
                folderIdLookup[folder.FolderId] = folder.FolderKey;

            // Holds the same pairs as folderIdLookup, copied into a long-keyed dictionary. The int
            // LastFolderId widens implicitly when looked up below, so both lookups resolve a given
            // folder id to the same key.
            var folderMutationIdLookup = new Dictionary<long, string>();
            foreach (var folder in folderIdLookup)
                folderMutationIdLookup[folder.Key] = folder.Value;

            // Every known folder key is sent to GetFolders(string[]), which keeps only folders
            // judged imported. Example: folders 3 → "a" (ImportedDuringMigration 1) and 4 → "b"
            // (0, ordinary timeline) give folderKeys ["a","b"], but only "a" comes back. With no
            // folders at all the array is empty and that overload yields nothing, leaving the
            // lookup below empty.
            var folderKeys = folderIdLookup.Select(x => x.Value).ToArray();
            var sourceFolders = this.GetFolders(folderKeys, cancellationToken);
            // Maps each imported FolderKey to its folder's LastMutationId; being in this
            // dictionary is what counts as imported for the loop below. ToDictionary throws if two
            // yielded folders carry the same FolderKey, which ends the enumeration before any
            // timeline is read.
            var folderLastMutationLookup = sourceFolders.ToDictionary(x => x.FolderKey, x => x.LastMutationId);

            // Started after the lookup passes, which each run under their own scope, so the time
            // spent building lookups is not inside this GetTimelines scope.
            using (OperationScope.Start("GetTimelines", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // No WHERE clause: deleted, demo and shared timelines are all read, and the
                    // only filtering is the imported-folder test in the loop.
                    const string query = @"
SELECT
  T.TimelineId
, T.TimelineHash
, T.LastMutationId
, T.TimelineKey
, T.TimelineName
, T.TimelineDescription
, T.GroupId
, T.LastFolderId
, T.IsDefault
, T.ExportMetadata
, T.ExcludeFromExports
, T.IsReadOnly
, T.IsReadOnlyChangable
, T.LatestActivityUpdateTime
, T.IsDemo
, T.TimelineType
, T.IsShared
, T.SharedCode
, T.UseSharedPassword
, T.SharedPassword
, T.IsDeleted
, T.DeleteCallerName
, T.DeleteCallerIpAddress
, T.TimelineDeleteTime
FROM [Timeline] T";

                    // Command and reader are disposed together with the connection when the loop
                    // ends or when the enumerator is disposed early, as foreach does on break; an
                    // enumerator that is abandoned without disposal keeps the connection open.
                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GroupKey ends up null when this column is NULL or when no group row
                            // has that id; in the second case GroupId is still set on the result,
                            // which is how the two cases differ.
                            var groupId = reader.IsDBNull(reader.GetOrdinal("GroupId")) ? null : (int?)reader.GetInt32(reader.GetOrdinal("GroupId"));

                            string sourceGroupKey;
                            if (groupId == null || !groupsLookup.TryGetValue(groupId.Value, out sourceGroupKey))
                                sourceGroupKey = null;

                            var lastFolderId = reader.IsDBNull(reader.GetOrdinal("LastFolderId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("LastFolderId"));

                            // Decides whether the timeline is yielded. A null LastFolderId skips
                            // this block, so such timelines are always kept, with FolderMutationId
                            // and FolderKey null. A non-null id must resolve through
                            // folderIdLookup to a key and then through folderLastMutationLookup to
                            // an imported folder; if either step fails, continue drops the row.
                            // Example: LastFolderId 4 → "b", not imported, so the timeline is
                            // dropped; LastFolderId 3 → "a" with LastMutationId 12, so
                            // FolderMutationId becomes 12.
                            long? folderLastMutationId = null;
                            if (lastFolderId != null)
                            {
                                if (folderIdLookup.TryGetValue(lastFolderId.Value, out var folderKey))
                                {
                                    if (folderLastMutationLookup.TryGetValue(folderKey, out var lastMutationId))
                                        folderLastMutationId = lastMutationId;
                                }

                                if (folderLastMutationId == null)
                                    continue;
                            }

                            // Reached only when LastFolderId is null or resolved to an imported
                            // folder, so for a non-null id the lookup always succeeds and
                            // lastFolderKey equals the folderKey matched above.
                            string lastFolderKey;
                            if (lastFolderId == null || !folderMutationIdLookup.TryGetValue(lastFolderId.Value, out lastFolderKey))
                                lastFolderKey = null;

                            // Integer flag columns become bool?: only 1 maps to true, any other
                            // value to false, and NULL to null. TimelineId, TimelineHash and
                            // LastMutationId are read without a NULL check, and each typed getter
                            // must match the column's stored type; LastMutationId is read here as
                            // a 64-bit integer. The SELECT column names must match the names
                            // passed to GetOrdinal, though their order does not matter.
                            var sourceTimeline = new SourceTimeline
                            {
                                TimelineId = reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                TimelineHash = reader.GetBlob(reader.GetOrdinal("TimelineHash")),
                                LastMutationId = reader.GetInt64(reader.GetOrdinal("LastMutationId")),
                                TimelineKey = reader.IsDBNull(reader.GetOrdinal("TimelineKey")) ? (Guid?)null : reader.GetGuid(reader.GetOrdinal("TimelineKey")),
                                TimelineName = reader.IsDBNull(reader.GetOrdinal("TimelineName")) ? null : reader.GetString(reader.GetOrdinal("TimelineName")),
                                TimelineDescription = reader.IsDBNull(reader.GetOrdinal("TimelineDescription")) ? null : reader.GetString(reader.GetOrdinal("TimelineDescription")),
                                GroupId = reader.IsDBNull(reader.GetOrdinal("GroupId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("GroupId")),
                                GroupKey = sourceGroupKey,
                                LastFolderId = reader.IsDBNull(reader.GetOrdinal("LastFolderId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("LastFolderId")),
                                FolderMutationId = folderLastMutationId,
                                FolderKey = lastFolderKey,
                                IsDefault = reader.IsDBNull(reader.GetOrdinal("IsDefault")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDefault")) == 1,
                                ExportMetadata = reader.IsDBNull(reader.GetOrdinal("ExportMetadata")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("ExportMetadata")) == 1,
                                ExcludeFromExports = reader.IsDBNull(reader.GetOrdinal("ExcludeFromExports")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("ExcludeFromExports")) == 1,
                                IsReadOnly = reader.IsDBNull(reader.GetOrdinal("IsReadOnly")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsReadOnly")) == 1,
                                IsReadOnlyChangable = reader.IsDBNull(reader.GetOrdinal("IsReadOnlyChangable")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsReadOnlyChangable")) == 1,
                                LatestActivityUpdateTime = reader.IsDBNull(reader.GetOrdinal("LatestActivityUpdateTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LatestActivityUpdateTime")),
                                IsDemo = reader.IsDBNull(reader.GetOrdinal("IsDemo")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDemo")) == 1,
                                TimelineType = reader.IsDBNull(reader.GetOrdinal("TimelineType")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("TimelineType")),
                                IsShared = reader.IsDBNull(reader.GetOrdinal("IsShared")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsShared")) == 1,
                                SharedCode = reader.IsDBNull(reader.GetOrdinal("SharedCode")) ? null : reader.GetString(reader.GetOrdinal("SharedCode")),
                                UseSharedPassword = reader.IsDBNull(reader.GetOrdinal("UseSharedPassword")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("UseSharedPassword")) == 1,
                                SharedPassword = reader.IsDBNull(reader.GetOrdinal("SharedPassword")) ? null : reader.GetString(reader.GetOrdinal("SharedPassword")),
                                IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                TimelineDeleteTime = reader.IsDBNull(reader.GetOrdinal("TimelineDeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("TimelineDeleteTime"))
                            };

                            // Each item is handed over while the reader is still open, so whatever
                            // the caller does between items runs with this connection held.
                            yield return sourceTimeline;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every folder of one timeline, deleted or not imported included, since this
        /// overload applies no import filter. The timeline id is bound as a parameter rather than
        /// written into the SQL, and an id with no folders yields nothing.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetFoldersForTimeline", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  F.FolderId
, F.TimelineId
, F.FolderKey
, F.CreatedTime
, F.FolderPath
, F.FolderSourceFileId
, F.ExportFilePath
, F.ModificationTime
, F.ModificationTimeTicks
, F.ResumeTime
, F.FolderScanTime
, F.LastOpenStartTime
, F.LastOpenEndTime
, F.LastModificationTime
, F.TimelineHash
, F.LastMutationId
, F.IsDeleted
, F.DeleteCallerName
, F.DeleteCallerIpAddress
, F.TimelineDeleteTime
FROM [Folder] F
WHERE F.TimelineId = @TimelineId";

                    using (var command = connection.CreateCommandX(query))
                    {
                        // The parameter name in the query text must match this name exactly for
                        // the value to be bound.
                        command.Parameters.Add(new SqlCeParameter("@TimelineId", timelineId));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // FolderId, TimelineId, FolderKey, TimelineHash and LastMutationId
                                // are read without a NULL check; folder LastMutationId is read as
                                // a 32-bit integer, while timelines and groups read theirs as
                                // 64-bit. The three folder overloads share this mapping, so a
                                // column change has to be made in all of them.
                                var sourceFolder = new SourceFolder
                                {
                                    FolderId = reader.GetInt32(reader.GetOrdinal("FolderId")),
                                    TimelineId = reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                    FolderKey = reader.GetString(reader.GetOrdinal("FolderKey")),
                                    CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                    FolderPath = reader.IsDBNull(reader.GetOrdinal("FolderPath")) ? null : reader.GetString(reader.GetOrdinal("FolderPath")),
                                    FolderSourceFileId = reader.IsDBNull(reader.GetOrdinal("FolderSourceFileId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("FolderSourceFileId")),
                                    ExportFilePath = reader.IsDBNull(reader.GetOrdinal("ExportFilePath")) ? null : reader.GetString(reader.GetOrdinal("ExportFilePath")),
                                    ModificationTime = reader.IsDBNull(reader.GetOrdinal("ModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ModificationTime")),
                                    ModificationTimeTicks = reader.IsDBNull(reader.GetOrdinal("ModificationTimeTicks")) ? (long?)null : reader.GetInt64(reader.GetOrdinal("ModificationTimeTicks")),
                                    ResumeTime = reader.IsDBNull(reader.GetOrdinal("ResumeTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ResumeTime")),
                                    FolderScanTime = reader.IsDBNull(reader.GetOrdinal("FolderScanTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FolderScanTime")),
                                    LastOpenStartTime = reader.IsDBNull(reader.GetOrdinal("LastOpenStartTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenStartTime")),
                                    LastOpenEndTime = reader.IsDBNull(reader.GetOrdinal("LastOpenEndTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenEndTime")),
                                    LastModificationTime = reader.IsDBNull(reader.GetOrdinal("LastModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastModificationTime")),
                                    TimelineHash = reader.GetBlob(reader.GetOrdinal("TimelineHash")),
                                    LastMutationId = reader.GetInt32(reader.GetOrdinal("LastMutationId")),
                                    IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                    DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                    DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                    TimelineDeleteTime = reader.IsDBNull(reader.GetOrdinal("TimelineDeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("TimelineDeleteTime"))
                                };

                                yield return sourceFolder;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null array means every folder and an empty array yields nothing, so an IN list is only
        /// built when it has at least one id. Ids with no folder are simply absent from the result,
        /// and repeating an id in the array does not repeat its row.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            // Because the method is an iterator, this early exit and everything below run on the
            // first MoveNext; the empty case returns before any scope or connection is created.
            if (folderIds != null && folderIds.Length == 0)
                yield break;

            using (OperationScope.Start("GetFoldersByFolderIds", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The WHERE clause is appended only for a non-null array, with the ids written
                    // as integer literals: [3, 7] gives WHERE F.FolderId IN (3,7).
                    var query = $@"
SELECT
  F.FolderId
, F.TimelineId
, F.FolderKey
, F.CreatedTime
, F.FolderPath
, F.FolderSourceFileId
, F.ExportFilePath
, F.ModificationTime
, F.ModificationTimeTicks
, F.ResumeTime
, F.FolderScanTime
, F.LastOpenStartTime
, F.LastOpenEndTime
, F.LastModificationTime
, F.TimelineHash
, F.LastMutationId
, F.IsDeleted
, F.DeleteCallerName
, F.DeleteCallerIpAddress
, F.TimelineDeleteTime
FROM [Folder] F
{(folderIds == null ? "" : $"WHERE F.FolderId IN ({string.Join(",", folderIds)})")}";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Yielded straight from the initializer with no filtering; apart from
                            // the absent import filter, the mapping matches the timeline-id
                            // overload above.
                            yield return new SourceFolder
                            {
                                FolderId = reader.GetInt32(reader.GetOrdinal("FolderId")),
                                TimelineId = reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                FolderKey = reader.GetString(reader.GetOrdinal("FolderKey")),
                                CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                FolderPath = reader.IsDBNull(reader.GetOrdinal("FolderPath")) ? null : reader.GetString(reader.GetOrdinal("FolderPath")),
                                FolderSourceFileId = reader.IsDBNull(reader.GetOrdinal("FolderSourceFileId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("FolderSourceFileId")),
                                ExportFilePath = reader.IsDBNull(reader.GetOrdinal("ExportFilePath")) ? null : reader.GetString(reader.GetOrdinal("ExportFilePath")),
                                ModificationTime = reader.IsDBNull(reader.GetOrdinal("ModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ModificationTime")),
                                ModificationTimeTicks = reader.IsDBNull(reader.GetOrdinal("ModificationTimeTicks")) ? (long?)null : reader.GetInt64(reader.GetOrdinal("ModificationTimeTicks")),
                                ResumeTime = reader.IsDBNull(reader.GetOrdinal("ResumeTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ResumeTime")),
                                FolderScanTime = reader.IsDBNull(reader.GetOrdinal("FolderScanTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FolderScanTime")),
                                LastOpenStartTime = reader.IsDBNull(reader.GetOrdinal("LastOpenStartTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenStartTime")),
                                LastOpenEndTime = reader.IsDBNull(reader.GetOrdinal("LastOpenEndTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenEndTime")),
                                LastModificationTime = reader.IsDBNull(reader.GetOrdinal("LastModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastModificationTime")),
                                TimelineHash = reader.GetBlob(reader.GetOrdinal("TimelineHash")),
                                LastMutationId = reader.GetInt32(reader.GetOrdinal("LastMutationId")),
                                IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                TimelineDeleteTime = reader.IsDBNull(reader.GetOrdinal("TimelineDeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("TimelineDeleteTime"))
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields only folders treated as imported: the first row read for a key sets the decision
        /// from ImportedDuringMigration = 1 or the owning timeline's TimelineType equal to
        /// LegacyExport, and later rows with the same key reuse it. A null or empty array yields
        /// nothing, unlike the int[] overload where null means all. The INNER JOIN drops folders
        /// whose TimelineId has no Timeline row.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            if (folderKeys == null || folderKeys.Length == 0)
               yield break;
            // Created afresh on each enumeration, since an iterator body reruns from the top for
            // every GetEnumerator, so decisions never carry over between enumerations.
            var foldersIsImported = new Dictionary<string, bool>();

            using (OperationScope.Start("GetFoldersByFolderKeys", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // One named parameter per key, numbered by position: keys ["a","b","c"] give
                    // @FolderKey0,@FolderKey1,@FolderKey2, and the loop below binds them in the
                    // same order. The statement grows by one parameter per key, so GetTimelines
                    // passing every folder key makes it as long as the folder count.
                    var parameterNames = folderKeys.Select((p, i) => "@FolderKey" + i).ToArray();
                    var query = $@"
SELECT
  F.FolderId
, F.TimelineId
, F.FolderKey
, F.CreatedTime
, F.FolderPath
, F.FolderSourceFileId
, F.ExportFilePath
, F.ModificationTime
, F.ModificationTimeTicks
, F.ResumeTime
, F.FolderScanTime
, F.LastOpenStartTime
, F.LastOpenEndTime
, F.LastModificationTime
, F.TimelineHash
, F.LastMutationId
, F.IsDeleted
, F.DeleteCallerName
, F.DeleteCallerIpAddress
, F.TimelineDeleteTime
, T.TimelineType
, F.ImportedDuringMigration
FROM [Folder] F
INNER JOIN [Timeline] T ON F.TimelineId = T.TimelineId
WHERE F.FolderKey IN ({string.Join(",", parameterNames)})";

                    using (var command = connection.CreateCommandX(query))
                    {
                        // A null key is bound as DBNull.Value, the ADO.NET marker for SQL NULL;
                        // under SQL comparison rules F.FolderKey IN (NULL) never matches, so null
                        // keys find nothing.
                        for (var i = 0; i < folderKeys.Length; i++)
                            command.Parameters.Add(new SqlCeParameter(parameterNames[i], (object)folderKeys[i] ?? DBNull.Value));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Key, flag and timeline type are read before the object so they
                                // can drive the filter below; a NULL ImportedDuringMigration
                                // becomes null, which the filter treats the same as 0.
                                var folderKey = reader.GetString(reader.GetOrdinal("FolderKey"));
                                var importedDuringMigration = reader.IsDBNull(reader.GetOrdinal("ImportedDuringMigration")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("ImportedDuringMigration")) == 1;
                                var timelineType = reader.IsDBNull(reader.GetOrdinal("TimelineType")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("TimelineType"));

                                var folder = new SourceFolder
                                {
                                    FolderId = reader.GetInt32(reader.GetOrdinal("FolderId")),
                                    TimelineId = reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                    FolderKey = folderKey,
                                    CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                    FolderPath = reader.IsDBNull(reader.GetOrdinal("FolderPath")) ? null : reader.GetString(reader.GetOrdinal("FolderPath")),
                                    FolderSourceFileId = reader.IsDBNull(reader.GetOrdinal("FolderSourceFileId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("FolderSourceFileId")),
                                    ExportFilePath = reader.IsDBNull(reader.GetOrdinal("ExportFilePath")) ? null : reader.GetString(reader.GetOrdinal("ExportFilePath")),
                                    ModificationTime = reader.IsDBNull(reader.GetOrdinal("ModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ModificationTime")),
                                    ModificationTimeTicks = reader.IsDBNull(reader.GetOrdinal("ModificationTimeTicks")) ? (long?)null : reader.GetInt64(reader.GetOrdinal("ModificationTimeTicks")),
                                    ResumeTime = reader.IsDBNull(reader.GetOrdinal("ResumeTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("ResumeTime")),
                                    FolderScanTime = reader.IsDBNull(reader.GetOrdinal("FolderScanTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FolderScanTime")),
                                    LastOpenStartTime = reader.IsDBNull(reader.GetOrdinal("LastOpenStartTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenStartTime")),
                                    LastOpenEndTime = reader.IsDBNull(reader.GetOrdinal("LastOpenEndTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastOpenEndTime")),
                                    LastModificationTime = reader.IsDBNull(reader.GetOrdinal("LastModificationTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastModificationTime")),
                                    TimelineHash = reader.GetBlob(reader.GetOrdinal("TimelineHash")),
                                    LastMutationId = reader.GetInt32(reader.GetOrdinal("LastMutationId")),
                                    IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                    DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                    DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                    TimelineDeleteTime = reader.IsDBNull(reader.GetOrdinal("TimelineDeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("TimelineDeleteTime"))
                                };

                                // Only the first row per key records a decision. Example: two rows
                                // with key "a", the first with ImportedDuringMigration 0 on a
                                // timeline that is not LegacyExport and the second with 1, are
                                // both skipped, because the second reuses the stored false. With
                                // no ORDER BY, which row comes first is whatever order the
                                // database returns.
                                if (!foldersIsImported.ContainsKey(folderKey))
                                    foldersIsImported[folderKey] = (importedDuringMigration == true || timelineType == (int)TimelineType.LegacyExport);

                                // A skipped folder has already been fully mapped; only the yield
                                // is avoided.
                                if (!(foldersIsImported[folderKey]))
                                    continue;

                                yield return folder;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows GetFolders(int[]): null means every group, empty yields nothing before any
        /// connection opens, and ids are written into the SQL as integer literals, e.g. [2, 8]
        /// gives IN (2,8). No import filter is applied and ImportedDuringMigration is not selected,
        /// so GetTimelines sees all groups.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            if (groupIds != null && groupIds.Length == 0)
                yield break;

            using (OperationScope.Start("GetGroupsByGroupIds", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var query = $@"
SELECT
  G.GroupId
, G.GroupKey
, G.IsUser
, G.IsEnabled
, G.IsDirectory
, G.CreatedTime
, G.LastMutationId
, G.LastActivityTime
, G.FirstActivityTime
, G.MinRarsId
, G.MaxRarsId
, G.SearchKey
, G.LastSummaryScanTime
, G.LastSchemaChangeTime
, G.IsDeleted
, G.DeleteCallerName
, G.DeleteCallerIpAddress
, G.DeleteTime
FROM [Group] G
{(groupIds == null ? "" : $"WHERE G.GroupId IN ({string.Join(",", groupIds)})")}";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // LastMutationId is read here as a non-nullable 64-bit value, whereas
                            // the key overload maps a NULL to 0 before reading.
                            yield return new SourceGroup
                            {
                                GroupId = reader.GetInt32(reader.GetOrdinal("GroupId")),
                                GroupKey = reader.GetString(reader.GetOrdinal("GroupKey")),
                                IsUser = reader.IsDBNull(reader.GetOrdinal("IsUser")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsUser")) == 1,
                                IsEnabled = reader.IsDBNull(reader.GetOrdinal("IsEnabled")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsEnabled")) == 1,
                                IsDirectory = reader.IsDBNull(reader.GetOrdinal("IsDirectory")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDirectory")) == 1,
                                CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                LastMutationId = reader.GetInt64(reader.GetOrdinal("LastMutationId")),
                                LastActivityTime = reader.IsDBNull(reader.GetOrdinal("LastActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastActivityTime")),
                                FirstActivityTime = reader.IsDBNull(reader.GetOrdinal("FirstActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FirstActivityTime")),
                                MinRarsId = reader.IsDBNull(reader.GetOrdinal("MinRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MinRarsId")),
                                MaxRarsId = reader.IsDBNull(reader.GetOrdinal("MaxRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MaxRarsId")),
                                SearchKey = reader.IsDBNull(reader.GetOrdinal("SearchKey")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SearchKey")),
                                LastSummaryScanTime = reader.IsDBNull(reader.GetOrdinal("LastSummaryScanTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastSummaryScanTime")),
                                LastSchemaChangeTime = reader.IsDBNull(reader.GetOrdinal("LastSchemaChangeTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastSchemaChangeTime")),
                                IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                DeleteTime = reader.IsDBNull(reader.GetOrdinal("DeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("DeleteTime"))
                            };
                        }
                    }
                }
            }
        }

        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            if (groupKeys == null || groupKeys.Length == 0)
                yield break;
            var groupsIsImported = new Dictionary<string, bool>();

            using (OperationScope.Start("GetGroupsByGroupKeys", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Same positional naming as the folder keys: ["x","y"] gives
                    // @GroupKey0,@GroupKey1, bound in order by the loop below.
                    var parameterNames = groupKeys.Select((p, i) => "@GroupKey" + i).ToArray();
                    var query = $@"
SELECT
  G.GroupId
, G.GroupKey
, G.IsUser
, G.IsEnabled
, G.IsDirectory
, G.CreatedTime
, G.LastMutationId
, G.LastActivityTime
, G.FirstActivityTime
, G.MinRarsId
, G.MaxRarsId
, G.SearchKey
, G.LastSummaryScanTime
, G.LastSchemaChangeTime
, G.IsDeleted
, G.DeleteCallerName
, G.DeleteCallerIpAddress
, G.DeleteTime
, G.ImportedDuringMigration
FROM [Group] G
WHERE G.GroupKey IN ({string.Join(",", parameterNames)})";

                    using (var command = connection.CreateCommandX(query))
                    {
                        for (var i = 0; i < groupKeys.Length; i++)
                            command.Parameters.Add(new SqlCeParameter(parameterNames[i], (object)groupKeys[i] ?? DBNull.Value));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var groupKey = reader.GetString(reader.GetOrdinal("GroupKey"));
                                var importedDuringMigration = reader.IsDBNull(reader.GetOrdinal("ImportedDuringMigration")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("ImportedDuringMigration")) == 1;
                                // A NULL LastMutationId becomes 0 here, so a consumer cannot tell
                                // a NULL from a stored 0.
                                var group = new SourceGroup
                                {
                                    GroupId = reader.GetInt32(reader.GetOrdinal("GroupId")),
                                    GroupKey = groupKey,
                                    IsUser = reader.IsDBNull(reader.GetOrdinal("IsUser")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsUser")) == 1,
                                    IsEnabled = reader.IsDBNull(reader.GetOrdinal("IsEnabled")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsEnabled")) == 1,
                                    IsDirectory = reader.IsDBNull(reader.GetOrdinal("IsDirectory")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDirectory")) == 1,
                                    CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                    LastMutationId = reader.IsDBNull(reader.GetOrdinal("LastMutationId")) ? 0 : reader.GetInt64(reader.GetOrdinal("LastMutationId")),
                                    LastActivityTime = reader.IsDBNull(reader.GetOrdinal("LastActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastActivityTime")),
                                    FirstActivityTime = reader.IsDBNull(reader.GetOrdinal("FirstActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FirstActivityTime")),
                                    MinRarsId = reader.IsDBNull(reader.GetOrdinal("MinRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MinRarsId")),
                                    MaxRarsId = reader.IsDBNull(reader.GetOrdinal("MaxRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MaxRarsId")),
                                    SearchKey = reader.IsDBNull(reader.GetOrdinal("SearchKey")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SearchKey")),
                                    LastSummaryScanTime = reader.IsDBNull(reader.GetOrdinal("LastSummaryScanTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastSummaryScanTime")),
                                    LastSchemaChangeTime = reader.IsDBNull(reader.GetOrdinal("LastSchemaChangeTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastSchemaChangeTime")),
                                    IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                    DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                    DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                    DeleteTime = reader.IsDBNull(reader.GetOrdinal("DeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("DeleteTime"))
                                };

                                // First-row-wins, as in the folder overload; a NULL or 0 flag on
                                // the first row stores false, so every row with that key is then
                                // skipped.
                                if (!groupsIsImported.ContainsKey(groupKey))
                                    groupsIsImported[groupKey] = importedDuringMigration == true;

                                if (!(groupsIsImported[groupKey]))
                                    continue;

                                yield return group;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the member groups of the given group lists, one result per GroupListItem row, so
        /// a group listed twice, or in two of the requested lists, is yielded once per entry. Null
        /// and empty arrays both yield nothing, unlike GetGroups(int[]) where null means all. The
        /// list id is not selected, so results from several lists cannot be told apart, and with no
        /// ORDER BY, list order is available only through Order.
        /// </summary>
        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            if (groupListIds == null || groupListIds.Length == 0)
                yield break;

            using (OperationScope.Start("GetGroupListsByGroupListIds", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // List ids are written into the SQL as integer literals, e.g. [5, 9] gives
                    // WHERE I.GroupListId IN (5,9). ItemIndex is aliased as [Order] in brackets
                    // because ORDER is a reserved word, and the reader looks it up by that alias.
                    var query = $@"
SELECT
  G.GroupId
, G.GroupKey
, G.IsUser
, G.IsEnabled
, G.IsDirectory
, G.CreatedTime
, G.LastActivityTime
, G.FirstActivityTime
, G.MinRarsId
, G.MaxRarsId
, I.ItemIndex AS [Order]
FROM [Group] G
INNER JOIN GroupListItem I on I.GroupId = G.GroupId
WHERE I.GroupListId IN ({string.Join(",", groupListIds)})";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // LastMutationId, SearchKey and the delete columns are not selected,
                            // so a SourceGroupList carries only the descriptive group fields plus
                            // Order.
                            yield return new SourceGroupList
                            {
                                GroupId = reader.GetInt32(reader.GetOrdinal("GroupId")),
                                GroupKey = reader.GetString(reader.GetOrdinal("GroupKey")),
                                IsUser = reader.IsDBNull(reader.GetOrdinal("IsUser")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsUser")) == 1,
                                IsEnabled = reader.IsDBNull(reader.GetOrdinal("IsEnabled")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsEnabled")) == 1,
                                IsDirectory = reader.IsDBNull(reader.GetOrdinal("IsDirectory")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDirectory")) == 1,
                                CreatedTime = reader.IsDBNull(reader.GetOrdinal("CreatedTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("CreatedTime")),
                                LastActivityTime = reader.IsDBNull(reader.GetOrdinal("LastActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("LastActivityTime")),
                                FirstActivityTime = reader.IsDBNull(reader.GetOrdinal("FirstActivityTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("FirstActivityTime")),
                                MinRarsId = reader.IsDBNull(reader.GetOrdinal("MinRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MinRarsId")),
                                MaxRarsId = reader.IsDBNull(reader.GetOrdinal("MaxRarsId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("MaxRarsId")),
                                Order = reader.IsDBNull(reader.GetOrdinal("Order")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("Order"))
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs eagerly and counts the Activity rows of one timeline, deleted ones included, since
        /// there is no IsDeleted filter; COUNT over ActivityId skips rows where that column is
        /// NULL, and a timeline with no activities counts 0. The id is written into the SQL as an
        /// integer literal, whereas GetActivities binds it as a parameter. Each call uses its own
        /// connection, so rows changed between this count and a later GetActivities enumeration
        /// make the two differ.
        /// </summary>
        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (OperationScope.Start("CountActivities", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var query = $@"SELECT COUNT(A.ActivityId) FROM [Activity] A WHERE A.TimelineId = {timelineId}";
                    var count = connection.ExecuteScalar<int>(query);
                    return count;
                }
            }
        }

        /// <summary>
        /// Streams every activity of one timeline, deleted ones included, in the order the database
        /// returns them, since there is no ORDER BY. FolderId and the StartTips, StartTimeTicks,
        /// EndTips and EndTimeTicks columns are read as non-nullable values; only TagId, GroupId
        /// and the flag and delete columns may come back null.
        /// </summary>
        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetActivities", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var query = @"
SELECT
  A.ActivityId
, A.TimelineId
, A.FolderId
, A.TagId
, A.GroupId
, A.StartTips
, A.StartTimeTicks
, A.EndTips
, A.EndTimeTicks
, A.IsDeleted
, A.DeleteCallerName
, A.DeleteCallerIpAddress
, A.TimelineDeleteTime
FROM [Activity] A
WHERE A.TimelineId = @TimelineId";

                    using (var command = connection.CreateCommandX(query))
                    {
                        // Bound as a parameter, so the query text is the same for every timeline
                        // id.
                        command.Parameters.Add(new SqlCeParameter("@TimelineId", timelineId));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                yield return new SourceActivity
                                {
                                    ActivityId = reader.GetInt32(reader.GetOrdinal("ActivityId")),
                                    TimelineId = reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                    FolderId = reader.GetInt32(reader.GetOrdinal("FolderId")),
                                    TagId = reader.IsDBNull(reader.GetOrdinal("TagId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TagId")),
                                    GroupId = reader.IsDBNull(reader.GetOrdinal("GroupId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("GroupId")),
                                    StartTips = reader.GetInt64(reader.GetOrdinal("StartTips")),
                                    StartTimeTicks = reader.GetInt64(reader.GetOrdinal("StartTimeTicks")),
                                    EndTips = reader.GetInt64(reader.GetOrdinal("EndTips")),
                                    EndTimeTicks = reader.GetInt64(reader.GetOrdinal("EndTimeTicks")),
                                    IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? (bool?)null : reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1,
                                    DeleteCallerName = reader.IsDBNull(reader.GetOrdinal("DeleteCallerName")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerName")),
                                    DeleteCallerIpAddress = reader.IsDBNull(reader.GetOrdinal("DeleteCallerIpAddress")) ? null : reader.GetString(reader.GetOrdinal("DeleteCallerIpAddress")),
                                    TimelineDeleteTime = reader.IsDBNull(reader.GetOrdinal("TimelineDeleteTime")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("TimelineDeleteTime"))
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a connection and disposes it at once without running a query. It returns normally
        /// only if OpenConnection returns and no cancellation was requested, so whatever
        /// OpenConnection throws reaches the caller unchanged. Unlike the other methods it runs
        /// under no OperationScope.
        /// </summary>
        public void AssertPassword(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
                cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Streams every GroupTimeStatistics row without filtering, including rows whose Day or
        /// GroupId is NULL; GetGroupStatisticsGroup reads the same table and adds GroupKey.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetGroupStatistics", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  GTS.Day
, GTS.GroupId
, GTS.WeekOfYear
, GTS.MonthStart
, GTS.TotalMinutes
, GTS.RecordedMinutes
FROM [GroupTimeStatistics] GTS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Day, WeekOfYear and MonthStart are all read as DateTimeOffset
                            // values, so WeekOfYear holds a point in time rather than a week
                            // number.
                            var day = reader.IsDBNull(reader.GetOrdinal("Day")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Day"));
                            var weekOfYear = reader.IsDBNull(reader.GetOrdinal("WeekOfYear")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("WeekOfYear"));
                            var monthStart = reader.IsDBNull(reader.GetOrdinal("MonthStart")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("MonthStart"));

                            var sum = new SourceDbGroupStatistics
                            {
                                Day = day,
                                GroupId = reader.IsDBNull(reader.GetOrdinal("GroupId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("GroupId")),
                                WeekOfYear = weekOfYear,
                                MonthStart = monthStart,
                                TotalMinutes = reader.IsDBNull(reader.GetOrdinal("TotalMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TotalMinutes")),
                                RecordedMinutes = reader.IsDBNull(reader.GetOrdinal("RecordedMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("RecordedMinutes"))
                            };

                            yield return sum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same TagTimeStatistics query as GetStatistics but keeps rows whose Day is NULL,
        /// mapping them into SourceDbTopStatistics. SplitMask is passed on as the integer read,
        /// without interpretation.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetTopStatistics", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  TS.Day
, TS.TagId
, TS.WorkingDay
, TS.SplitMask
, TS.TotalMinutes
, TS.RecordedMinutes
FROM [TagTimeStatistics] TS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var day = reader.IsDBNull(reader.GetOrdinal("Day")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Day"));
                            // WorkingDay is read as a DateTimeOffset, like Day, and is null when
                            // the column is NULL.
                            var workingDay = reader.IsDBNull(reader.GetOrdinal("WorkingDay")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("WorkingDay"));

                            yield return new SourceDbTopStatistics
                            {
                                Day = day,
                                TagId = reader.IsDBNull(reader.GetOrdinal("TagId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TagId")),
                                WorkingDay = workingDay,
                                SplitMask = reader.IsDBNull(reader.GetOrdinal("SplitMask")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SplitMask")),
                                TotalMinutes = reader.IsDBNull(reader.GetOrdinal("TotalMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TotalMinutes")),
                                RecordedMinutes = reader.IsDBNull(reader.GetOrdinal("RecordedMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("RecordedMinutes"))
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rows as GetGroupStatistics plus GroupKey, which is null when the column is NULL; no
        /// row is dropped for NULL values.
        /// </summary>
        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetGroupStatisticsGroup", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  GTS.Day
, GTS.GroupKey
, GTS.GroupId
, GTS.WeekOfYear
, GTS.MonthStart
, GTS.TotalMinutes
, GTS.RecordedMinutes
FROM [GroupTimeStatistics] GTS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var day = reader.IsDBNull(reader.GetOrdinal("Day")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Day"));
                            var weekOfYear = reader.IsDBNull(reader.GetOrdinal("WeekOfYear")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("WeekOfYear"));
                            var monthStart = reader.IsDBNull(reader.GetOrdinal("MonthStart")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("MonthStart"));
                            var groupKey = reader.IsDBNull(reader.GetOrdinal("GroupKey")) ? null : reader.GetString(reader.GetOrdinal("GroupKey"));

                            var sum = new SourceDbGroupStatisticsGroup
                            {
                                Day = day,
                                GroupKey = groupKey,
                                GroupId = reader.IsDBNull(reader.GetOrdinal("GroupId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("GroupId")),
                                WeekOfYear = weekOfYear,
                                MonthStart = monthStart,
                                TotalMinutes = reader.IsDBNull(reader.GetOrdinal("TotalMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TotalMinutes")),
                                RecordedMinutes = reader.IsDBNull(reader.GetOrdinal("RecordedMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("RecordedMinutes"))
                            };

                            yield return sum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every TagTimeStatistics row but yields only those with a non-null Day. Example:
        /// one row with a Day value and one with NULL Day yield a single item.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetStatistics", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  TS.Day
, TS.TagId
, TS.WorkingDay
, TS.SplitMask
, TS.TotalMinutes
, TS.RecordedMinutes
FROM [TagTimeStatistics] TS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var day = reader.IsDBNull(reader.GetOrdinal("Day")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Day"));
                            var workingDay = reader.IsDBNull(reader.GetOrdinal("WorkingDay")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("WorkingDay"));

                            var sum = new SourceDbStatistics
                            {
                                Day = day,
                                TagId = reader.IsDBNull(reader.GetOrdinal("TagId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TagId")),
                                WorkingDay = workingDay,
                                SplitMask = reader.IsDBNull(reader.GetOrdinal("SplitMask")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SplitMask")),
                                TotalMinutes = reader.IsDBNull(reader.GetOrdinal("TotalMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TotalMinutes")),
                                RecordedMinutes = reader.IsDBNull(reader.GetOrdinal("RecordedMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("RecordedMinutes")),
                            };

                            // The filter acts after mapping, so a NULL-Day row is still fully
                            // read; GetTopStatistics and GetStatisticsGroups keep such rows.
                            if (sum.Day != null)
                                yield return sum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same table as GetStatistics with TagKey added; every row is yielded, Day and TagKey
        /// possibly null.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetStatisticsGroups", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  TS.Day
, TS.TagKey
, TS.TagId
, TS.WorkingDay
, TS.SplitMask
, TS.TotalMinutes
, TS.RecordedMinutes
FROM [TagTimeStatistics] TS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var day = reader.IsDBNull(reader.GetOrdinal("Day")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Day"));
                            var tagKey = reader.IsDBNull(reader.GetOrdinal("TagKey")) ? null : reader.GetString(reader.GetOrdinal("TagKey"));
                            var workingDay = reader.IsDBNull(reader.GetOrdinal("WorkingDay")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("WorkingDay"));

                            var sum = new SourceDbStatisticsGroup
                            {
                                Day = day,
                                TagKey = tagKey,
                                TagId = reader.IsDBNull(reader.GetOrdinal("TagId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TagId")),
                                WorkingDay = workingDay,
                                SplitMask = reader.IsDBNull(reader.GetOrdinal("SplitMask")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SplitMask")),
                                TotalMinutes = reader.IsDBNull(reader.GetOrdinal("TotalMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TotalMinutes")),
                                RecordedMinutes = reader.IsDBNull(reader.GetOrdinal("RecordedMinutes")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("RecordedMinutes"))
                            };

                            yield return sum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams all TimeSheet rows for every timeline. Unlike most reads here, even TimeSheetId
        /// and TimelineId are nullable in the result, and no row is skipped.
        /// </summary>
        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetTimesheets", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  TS.TimeSheetId
, TS.TimelineId
, TS.Time
, TS.Message
FROM [TimeSheet] TS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Time is the only date column and is null when the column is NULL;
                            // Message may be null as well.
                            var time = reader.IsDBNull(reader.GetOrdinal("Time")) ? (DateTimeOffset?)null : reader.GetDateTimeOffset(reader.GetOrdinal("Time"));

                            yield return new SourceTimeSheet
                            {
                                TimeSheetId = reader.IsDBNull(reader.GetOrdinal("TimeSheetId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TimeSheetId")),
                                TimelineId = reader.IsDBNull(reader.GetOrdinal("TimelineId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TimelineId")),
                                Time = time,
                                Message = reader.IsDBNull(reader.GetOrdinal("Message")) ? null : reader.GetString(reader.GetOrdinal("Message"))
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams all TagShortcut rows. Every column, including TagTitle, the Selected day flags,
        /// StopAny and Enabled, is kept as a nullable integer exactly as read, with no conversion
        /// to bool or string, so interpretation is left to the consumer.
        /// </summary>
        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetTagShortcuts", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"
SELECT
  TS.ShortcutId
, TS.TagTitle
, TS.StartHour
, TS.StartMinute
, TS.SelectedDay
, TS.SelectedMonday
, TS.SelectedTuesday
, TS.SelectedWednesday
, TS.SelectedThursday
, TS.SelectedFriday
, TS.SelectedSaturday
, TS.SelectedSunday
, TS.StopAny
, TS.StopHour
, TS.StopMinute
, TS.Enabled
FROM [TagShortcut] TS";

                    using (var command = connection.CreateCommandX(query))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return new SourceTagShortcut
                            {
                                ShortcutId = reader.IsDBNull(reader.GetOrdinal("ShortcutId")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("ShortcutId")),
                                TagTitle = reader.IsDBNull(reader.GetOrdinal("TagTitle")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("TagTitle")),
                                StartHour = reader.IsDBNull(reader.GetOrdinal("StartHour")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("StartHour")),
                                StartMinute = reader.IsDBNull(reader.GetOrdinal("StartMinute")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("StartMinute")),
                                SelectedDay = reader.IsDBNull(reader.GetOrdinal("SelectedDay")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedDay")),
                                SelectedMonday = reader.IsDBNull(reader.GetOrdinal("SelectedMonday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedMonday")),
                                SelectedTuesday = reader.IsDBNull(reader.GetOrdinal("SelectedTuesday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedTuesday")),
                                SelectedWednesday = reader.IsDBNull(reader.GetOrdinal("SelectedWednesday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedWednesday")),
                                SelectedThursday = reader.IsDBNull(reader.GetOrdinal("SelectedThursday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedThursday")),
                                SelectedFriday = reader.IsDBNull(reader.GetOrdinal("SelectedFriday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedFriday")),
                                SelectedSaturday = reader.IsDBNull(reader.GetOrdinal("SelectedSaturday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedSaturday")),
                                SelectedSunday = reader.IsDBNull(reader.GetOrdinal("SelectedSunday")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("SelectedSunday")),
                                StopAny = reader.IsDBNull(reader.GetOrdinal("StopAny")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("StopAny")),
                                StopHour = reader.IsDBNull(reader.GetOrdinal("StopHour")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("StopHour")),
                                StopMinute = reader.IsDBNull(reader.GetOrdinal("StopMinute")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("StopMinute")),
                                Enabled = reader.IsDBNull(reader.GetOrdinal("Enabled")) ? (int?)null : (int?)reader.GetInt32(reader.GetOrdinal("Enabled"))
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Eager read of the DesktopSettings setting. Returns null when the scalar read gives null;
        /// otherwise the JSON is parsed as a SourcePinnedTagsDocument and only its PinnedTags array
        /// is returned, so any other content of that setting is not passed on.
        /// </summary>
        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetPinnedTags", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = "SELECT Value FROM Setting WHERE Name = 'DesktopSettings'";
                    var json = connection.ExecuteScalar<string>(query);
                    if (json == null)
                        return null;

                    var document = JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(json, Json.Settings);
                    return document.PinnedTags;
                }
            }
        }

        /// <summary>
        /// Same pattern as GetDatabaseSettings for the LastActiveTagController setting: null when
        /// the scalar read gives null, otherwise the JSON deserialized with Json.Settings into
        /// SourceLastActiveTagController.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetLastActiveTagController", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = "SELECT Value FROM Setting WHERE Name = 'LastActiveTagController'";
                    var json = connection.ExecuteScalar<string>(query);
                    if (json == null)
                        return null;

                    var settings = JsonConvert.DeserializeObject<SourceLastActiveTagController>(json, Json.Settings);
                    return settings;
                }
            }
        }

        /// <summary>
        /// Reads the LastStopwatchTag setting the same way: null when absent from the scalar read,
        /// otherwise its JSON deserialized with the shared settings.
        /// </summary>
        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetLastStopwatchTag", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = "SELECT Value FROM Setting WHERE Name = 'LastStopwatchTag'";
                    var json = connection.ExecuteScalar<string>(query);
                    if (json == null)
                        return null;

                    var settings = JsonConvert.DeserializeObject<SourceLastStopwatchTag>(json, Json.Settings);
                    return settings;
                }
            }
        }

        /// <summary>
        /// Reads the LastTimerDurations setting the same way, eagerly, with its own connection and
        /// scope.
        /// </summary>
        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("GetLastTimerDurations", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = "SELECT Value FROM Setting WHERE Name = 'LastTimerDurations'";
                    var json = connection.ExecuteScalar<string>(query);
                    if (json == null)
                        return null;

                    var settings = JsonConvert.DeserializeObject<SourceLastTimerDurations>(json, Json.Settings);
                    return settings;
                }
            }
        }
    }
}
