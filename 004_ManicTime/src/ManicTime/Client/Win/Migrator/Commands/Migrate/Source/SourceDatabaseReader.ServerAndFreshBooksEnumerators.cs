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
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var dataReader in connection.Query("select Data, Owner from ServerDocument"))
                {
                    var data = (string)dataReader[0];
                    var serverDocument = JsonConvert.DeserializeObject<SourceServerDocument>(data, Json.Settings);
                    ApplicationConfigurator.SetFirstIfDefaultOswner(serverDocument, (string)dataReader[1]);
                    yield return serverDocument;
                }
            }
        }

        public IEnumerable<SourceTimelineShare> GetTimelineSharesEnumerator(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var dataReader in connection.Query("select ExportUrl, DataId, TimelineId, OwnerAccessId, DefaultAccessId from TimelineShare"))
                {
                    yield return new SourceTimelineShare
                    {
                        ExportUrl = (string)dataReader[0],
                        DataId = (int)dataReader[1],
                        TimelineId = (int)dataReader[2],
                        OwnerAccessId = dataReader[3].ToNullableInt32(),
                        DefaultAccessId = dataReader[4].ToNullableInt32(),
                    };
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDataEnumerator(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var dataReader in connection.Query(
                    "select Timestamp, Data from PluginsQueryData where ApiUrl = @ApiUrl",
                    new KeyValuePair<string, object>("@ApiUrl", FreshBooksPlugin.PluginName)))
                {
                    var freshBooksDataBlob = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                       (string)dataReader[1],
                       Json.Settings);

                    yield return freshBooksDataBlob;
                }
            }
        }
    }
}
