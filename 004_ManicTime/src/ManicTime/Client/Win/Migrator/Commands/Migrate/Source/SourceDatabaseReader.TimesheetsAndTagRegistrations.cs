/*
 * Streams timesheets, tag source registrations and tag shortcuts out of the source database as
 * typed objects by reading JSON text from the first column of each query row. The three readers
 * share one pattern: start an operation scope, open a connection with the token, run a SELECT,
 * then deserialize each row with the shared Json.Settings and yield it. All three are iterators,
 * so no query runs until enumeration begins.
 */
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Because this is an iterator, the cancellation check and connection opening happen on the
        /// first MoveNext, not when the method is called; the connection and scope stay open across
        /// every yield until enumeration ends.
        /// </summary>
        public IEnumerable<SourceTimeSheet> ReadTimeSheets(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (OperationScope.Start("<timesheet scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = "<timesheet query>";
                    var rows = connection.Query(sql);

                    foreach (var row in rows)
                    {
                        // Column 0 holds the serialized document; all three readers deserialize
                        // with the same Json.Settings.
                        var doc =
                            (SourceTimeSheet)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTimeSheet),
                                Json.Settings);

                        yield return doc;
                    }
                }
            }
        }

        /// <summary>
        /// Here the token is only passed to OpenConnection; no separate check runs before the scope
        /// starts.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstances(CancellationToken ct)
        {
            using (OperationScope.Start("<tag source scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = @"
                    SELECT data from tag_source_registration
                ";
                    var rows = connection.Query(sql);

                    foreach (var row in rows)
                    {
                        var doc =
                            (SourceTagSourceInstanceDocument)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTagSourceInstanceDocument),
                                Json.Settings);

                        yield return doc;
                    }
                }
            }
        }

        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (OperationScope.Start("<tag shortcut scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = @"
                    SELECT data from tag_shortcut_registration
                ";
                    var rows = connection.Query(sql);

                    foreach (var row in rows)
                    {
                        var doc =
                            (SourceTagShortcut)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTagShortcut),
                                Json.Settings);

                        // A caller that stops early disposes the enumerator, which runs both using
                        // blocks and closes the connection and scope.
                        yield return doc;
                    }
                }
            }
        }
    }
}
