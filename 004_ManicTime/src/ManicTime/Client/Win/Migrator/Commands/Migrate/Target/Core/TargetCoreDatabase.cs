/*
 * Writes migrated timeline data into the target SQL store inside a caller-supplied transaction:
 * change-log and environment documents, view-timeline documents, content and change rows, and
 * named sequence values. Document work goes through the shared document database, and the content
 * table name comes from the timeline database provider. The change-table name is built here from
 * the change-log key. Every method except SetSequenceAsync wraps its work in a SqlConnectionScope.
 */
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Stores change-log, environment and view-timeline documents.
        /// </summary>
        private readonly SqlDocumentDatabase documentDatabase;
        /// <summary>
        /// Maps a change-log key to its per-timeline content table.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider databaseProvider;

        public TargetCoreDatabase(SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider databaseProvider)
        {
            this.documentDatabase = documentDatabase;
            this.databaseProvider = databaseProvider;
        }

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (new SqlConnectionScope())
            {
                // Looks up documents by the single change-log key only.
                var documentsDto = await documentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithKeys(changeLogKey), cancellationToken)
                    .ConfigureAwait(false);

                // Yields null when no document has that key, and throws if more than one matches.
                return documentsDto.SingleOrDefault();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog,
            CancellationToken cancellationToken)
        {
            using (new SqlConnectionScope())
            {
                return await documentDatabase.UpdateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (new SqlConnectionScope())
            {
                // The environment id is stored as the FirstText of a TextPair document.
                return documentDatabase.CreateAsync(transaction, new TextPair { FirstText = environmentId }, cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(
            IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            string shareId;
            string timelineBackupId;
            string parentTimelineId;
            Dictionary<string, object> customData;
            // The plugin helper decides whether this timeline is migrated and supplies its share
            // id, parent id, backup id and migration data through the out parameters.
            var isValid = Plugins.TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo, out shareId,
                out parentTimelineId, out timelineBackupId, out customData);
            // An invalid timeline is skipped rather than failing the migration, so callers receive
            // a completed task with a null result.
            if (!isValid)
            {
                return Task.FromResult((ViewTimeline) null);
            }
            using (new SqlConnectionScope())
            {
                // The source timeline id becomes the Etag, and a deleted source timeline becomes
                // an archived view timeline.
                var viewTimeline = new ViewTimeline
                {
                    Etag = sourceTimeline.TimelineId,
                    Name = shareId,
                    BackupTimelineName = timelineBackupId,
                    IsArchived = sourceTimeline.IsDeleted,
                    Description = string.IsNullOrEmpty(sourceTimeline.TimelineDescription) ? null : sourceTimeline.TimelineDescription,
                    IsAlwaysOffline = sourceTimeline.privacySettings.IsModelServerPrivate,
                    Security = sourceTimeline.privacySettings.IsServerPrivate,
                    ParentTimelineName = parentTimelineId,
                    CustomData = sourceTimeline.CustomDataDict,
                    MigrationInfo = customData
                };
                return documentDatabase.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (new SqlConnectionScope())
            {
                // Each change-log key has its own content table, named by the provider.
                var databaseTable = databaseProvider.GetContentTable(changeLogKey);

                // Inserts exactly one row, pairing the content id with its raw bytes.
                return transaction.InsertAsync(databaseTable, new[]
                {
                    new DbRow(contentId, content)
                }, cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogKey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (new SqlConnectionScope())
            {
                // Change tables are per timeline, so the table name is built from the key and
                // placed in the SQL text, while the row values are passed as parameters.
                var table = $"ChangeTable{changeLogKey.GetTimelineDatabaseKey()}";
                var query =
                    $"INSERT INTO [dbo].[{table}] ([Sequence], [ContentID]) VALUES(@Sequence, @ContentID)";

                return transaction.ExecuteNonQueryAsync(query,
                    new[] { DbQueryParameter.Create("Sequence", lastSequence), DbQueryParameter.Create("ContentID", contentId) }, cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            // Acts as an upsert. The UPDATE reports how many rows it changed, and a count of zero
            // means no row has this name yet.
            var count = await transaction.ExecuteNonQueryAsync("UPDATE [dbo].[Sequences] SET [Value]=@Value WHERE [Name]=@Name",
                new[]
                {
                    DbQueryParameter.Create("Name", name), DbQueryParameter.Create("Value", value)
                }, cancellationToken).ConfigureAwait(false);
            if (count == 0)
            {
                // For example, setting a name that has no row yet gives a count of 0 from the
                // UPDATE, so this INSERT adds it. A second call with the same name then updates
                // that one row.
                await transaction.ExecuteNonQueryAsync("INSERT INTO [dbo].[Sequences] ([Name], [Value]) VALUES (@Name, @Value)",
                    new[]
                    {
                        DbQueryParameter.Create("Name", name), DbQueryParameter.Create("Value", value)
                    }, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
