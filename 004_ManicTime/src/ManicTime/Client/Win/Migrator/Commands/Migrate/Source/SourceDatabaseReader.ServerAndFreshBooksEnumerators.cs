/*
 * Three lazy readers stream rows from the source SQL Server CE database: server documents parsed
 * from JSON and given an owner, timeline shares mapped column by column, and FreshBooks plugin
 * data parsed from JSON. Each opens its own connection, which stays open until enumeration
 * finishes or the enumerator is disposed, so callers should finish or dispose each sequence.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceServerDocument> GetSourceServerDocumentsEnumerator(CancellationToken cancellationToken)
        {
            // As this is an iterator, the cancellation check and the connection opening happen on
            // the first MoveNext, not when the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var row in connection.Query("select Data, Owner from ServerDocument"))
                {
                    var data = (string)row[0];
                    var serverDocument = JsonConvert.DeserializeObject<SourceServerDocument>(data, Json.Settings);
                    // The row's Owner column is passed with the parsed document to
                    // SetFirstIfDefaultOwner before the document is yielded.
                    ApplicationConfigurator.SetFirstIfDefaultOwner(serverDocument, (string)row[1]);
                    yield return serverDocument;
                }
            }
        }

        public IEnumerable<SourceTimelineShare> GetTimelineSharesEnumerator(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var row in connection.Query("select ExportUrl, DataId, TimelineId, OwnerAccessId, DefaultAccessId from TimelineShare"))
                {
                    // The two access ids are read as nullable ints, while ExportUrl, DataId and
                    // TimelineId are cast directly from the row.
                    yield return new SourceTimelineShare
                    {
                        ExportUrl = (string)row[0],
                        DataId = (int)row[1],
                        TimelineId = (int)row[2],
                        OwnerAccessId = row[3].ToNullableInt32(),
                        DefaultAccessId = row[4].ToNullableInt32(),
                    };
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDataEnumerator(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                // Only PluginsQueryData rows whose ApiUrl equals the FreshBooks plugin name are
                // read, and only the Data column is deserialized.
                foreach (var row in connection.Query(
                    "select Timestamp, Data from PluginsQueryData where ApiUrl = @ApiUrl",
                    new KeyValuePair<string, object>("@ApiUrl", FreshBooksPlugin.PluginName)))
                {
                    yield return JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                       (string)row[1],
                       Json.Settings);
                }
            }
        }
    }
}
