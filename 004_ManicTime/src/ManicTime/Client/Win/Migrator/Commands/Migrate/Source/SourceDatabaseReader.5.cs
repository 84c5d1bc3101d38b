using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Calendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Categories;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Configuration;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines.GpsLocation;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timelines.Notes;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.WorkTimeTargetGoals;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> ReadTimeSheets(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (OperationScope.Begin("<timesheet scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = "<timesheet query>";
                    var rows = ExecuteQuery(connection, sql);

                    foreach (var row in rows)
                    {
                        var doc =
                            (SourceTimeSheet)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTimeSheet),
                                HistoricJsonUtilities.CreateDefaultSettings());

                        yield return doc;
                    }
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstances(CancellationToken ct)
        {
            using (OperationScope.Begin("<tag source scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = @"
                    SELECT data from tag_source_registration
                ";
                    var rows = ExecuteQuery(connection, sql);

                    foreach (var row in rows)
                    {
                        var doc =
                            (SourceTagSourceInstanceDocument)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTagSourceInstanceDocument),
                                HistoricJsonUtilities.CreateDefaultSettings());

                        yield return doc;
                    }
                }
            }
        }

        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (OperationScope.Begin("<tag shortcut scope>", null))
            {
                using (var connection = OpenConnection(ct))
                {
                    var sql = @"
                    SELECT data from tag_shortcut_registration
                ";
                    var rows = ExecuteQuery(connection, sql);

                    foreach (var row in rows)
                    {
                        var doc =
                            (SourceTagShortcut)JsonConvert.DeserializeObject(
                                (string)row[0],
                                typeof(SourceTagShortcut),
                                HistoricJsonUtilities.CreateDefaultSettings());

                        yield return doc;
                    }
                }
            }
        }
    }
}
