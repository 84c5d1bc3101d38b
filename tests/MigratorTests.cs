using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Mono.Data.Sqlite;
using Xunit;

public class MigratorTests
{
    private sealed class Run
    {
        public int ExitCode;
        public string Output;
        public string Errors;
    }

    /// <summary>Starts the migrator as the README does: mono Migrator.exe with the given command line.</summary>
    private static Run Start(params string[] args)
    {
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrator.exe");
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (var process = Process.Start(info))
        {
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return new Run { ExitCode = process.ExitCode, Output = output, Errors = errors.Result };
        }
    }

    /// <summary>The old-format database of tests/Data/SourceDatabase.sql, with more SQL run after it.</summary>
    private static string SourceDatabase(string path, string moreSql = "")
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Parts.slnx")))
            root = Path.GetDirectoryName(root);
        using (var connection = new SqliteConnection("Data Source=" + path))
        {
            connection.Open();
            using (var command = new SqliteCommand(File.ReadAllText(Path.Combine(root, "tests", "Data", "SourceDatabase.sql")) + moreSql, connection))
                command.ExecuteNonQuery();
        }
        return path;
    }

    private static string[] Column(string databasePath, string query)
    {
        using (var connection = new SqliteConnection("Data Source=" + databasePath))
        using (var command = new SqliteCommand(query, connection))
        {
            connection.Open();
            using (var reader = command.ExecuteReader())
            {
                var values = new System.Collections.Generic.List<string>();
                while (reader.Read())
                    values.Add(Convert.ToString(reader.GetValue(0)));
                return values.ToArray();
            }
        }
    }

    [Fact]
    public void Migrate_copies_and_validates_the_source_prepares_the_target_and_stops_at_the_first_hidden_value()
    {
        using (var folder = new TestFolder())
        {
            var source = SourceDatabase(folder.File("data/ManicTime.sdf", ""));
            var run = Start("migrate", "-DataDirectory", Path.Combine(folder.Path, "data"), "-TempDirectory", Path.Combine(folder.Path, "temp"));

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Info:{\"Message\":\"Validating source database\"}", run.Output);
            Assert.Contains("Embedded strings and values are not decoded.", run.Errors);
            Assert.Contains("MigrateChangeLogsStateMachine", run.Errors);
            var temp = Directory.GetFiles(Path.Combine(folder.Path, "temp"));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(temp.Single(f => Path.GetFileName(f).StartsWith("ManicTime-"))));
            var target = temp.Single(f => Path.GetFileName(f).StartsWith("ManicTimeCore-"));
            Assert.Equal(new[] { "Computer on and off" },
                Column(target, "SELECT Json FROM Documents WHERE Type = 'ViewTimeline' ORDER BY Id")
                    .Select(json => (string)Newtonsoft.Json.Linq.JObject.Parse(json)["Description"]).Where(d => d != null));
            Assert.Equal(new[] { "v3" }, Column(target, "SELECT json_extract(Json, '$.FirstText') FROM Documents WHERE Type = 'TextPair'"));
            Assert.True(File.Exists(source));
            Assert.False(File.Exists(Path.Combine(folder.Path, "data", "ManicTimeCore.db")));
        }
    }

    [Fact]
    public void Migrate_without_the_source_database_fails_naming_the_file_the_settings_give()
    {
        using (var folder = new TestFolder())
        {
            var run = Start("migrate", "-DataDirectory", folder.Path, "-TempDirectory", Path.Combine(folder.Path, "temp"));
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Error:{\"Message\":\"Source database file not found at path: " + Path.Combine(folder.Path, "ManicTime.sdf") + "\"}", run.Output);

            run = Start("migrate", "-DataDirectory", folder.Path, "-TempDirectory", folder.Path, "-DatabasePath", "Old.sdf");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Source database file not found at path: " + Path.Combine(folder.Path, "Old.sdf"), run.Output);
        }
    }

    [Fact]
    public void Migrate_refuses_a_source_file_that_is_not_a_database_before_copying_it()
    {
        using (var folder = new TestFolder())
        {
            folder.File("ManicTime.sdf", "this is not a database, it is plain text long enough to be read as a header page");
            var run = Start("migrate", "-DataDirectory", folder.Path, "-TempDirectory", Path.Combine(folder.Path, "temp"));
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("SdfDatabaseValidator.Validate", run.Errors);
            Assert.False(Directory.Exists(Path.Combine(folder.Path, "temp")));
        }
    }

    [Fact]
    public void Schema_upgrade_creates_the_target_tables_once()
    {
        using (var folder = new TestFolder())
        {
            var target = Path.Combine(folder.Path, "target", "ManicTimeCore.db");
            var first = Start("schemaupgrade", "-ManicTimeDbFilePath", target);
            var second = Start("SchemaUpgrade", "-manictimedbfilepath", target);

            Assert.Equal(0, first.ExitCode);
            Assert.Contains("Schema upgraded by 1 version(s)", first.Output);
            Assert.Equal(0, second.ExitCode);
            Assert.Contains("Schema upgraded by 0 version(s)", second.Output);
            Assert.Equal(new[] { "Documents", "Sequences" }, Column(target, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
            Assert.Equal(1, Start("schemaupgrade").ExitCode);
        }
    }

    [Fact]
    public void An_unknown_option_is_logged_as_an_error_with_exit_code_1()
    {
        var run = Start("--frobnicate");
        Assert.Equal(1, run.ExitCode);
        Assert.Contains("ERROR Unknown command line option: --frobnicate", run.Errors);
    }

    [Fact]
    public void The_parser_takes_known_settings_in_pairs_and_refuses_anything_else()
    {
        var result = CommandLineParser.Parse(new[] { "MIGRATE", "-datadirectory", "/d", "-DatabasePassword", "p w" });
        Assert.True(result.IsMigrate);
        Assert.Equal("/d", result.Settings["DataDirectory"]);
        Assert.Equal("p w", result.Settings["DatabasePassword"]);
        Assert.Equal("MIGRATE -datadirectory /d -DatabasePassword \"p w\"", result.ToString());

        Assert.Null(CommandLineParser.Parse(new[] { "migrate", "-DataDirectory" }).Command);
        Assert.Null(CommandLineParser.Parse(new[] { "migrate", "-Port", "80" }).Command);
        Assert.Null(CommandLineParser.Parse(new[] { "export" }).Command);
        Assert.Null(CommandLineParser.Parse(new string[0]).Command);
    }

    [Fact]
    public void The_reader_joins_timelines_to_their_group_and_last_folder_and_reads_missing_settings_as_null()
    {
        using (var folder = new TestFolder())
        {
            var path = SourceDatabase(folder.File("ManicTime.sdf", ""),
                "INSERT INTO Folder (FolderId, TimelineId, FolderKey, LastMutationId, ImportedDuringMigration) VALUES (5, 4, 'Files', 6, 1);" +
                "INSERT INTO Timeline (TimelineId, TimelineHash, LastMutationId, LastFolderId) VALUES (3, X'05', 1, 9);" +
                "INSERT INTO Timeline (TimelineId, TimelineHash, LastMutationId, LastFolderId) VALUES (4, X'06', 1, 5);");
            var reader = new SourceDatabaseReader(path, null);

            var timelines = reader.GetTimelines(CancellationToken.None).ToArray();
            Assert.Equal(new[] { 1, 2, 4 }, timelines.Select(t => t.TimelineId));
            Assert.Equal(new[] { "Work", null, null }, timelines.Select(t => t.GroupKey));
            Assert.Equal(("Files", 6L), (timelines[2].FolderKey, timelines[2].FolderMutationId));
            Assert.Equal(new DateTimeOffset(2026, 12, 17, 18, 0, 0, TimeSpan.FromHours(1)), timelines[0].LatestActivityUpdateTime);
            Assert.Equal("anna", reader.GetDatabaseSettings(CancellationToken.None).UserName);

            using (var connection = new SqliteConnection("Data Source=" + path))
            using (var command = new SqliteCommand("DELETE FROM Setting", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            Assert.Null(reader.GetDatabaseSettings(CancellationToken.None));
            Assert.Null(reader.GetLastStopwatchTag(CancellationToken.None));
        }
    }

    [Fact]
    public void The_source_is_copied_while_open_elsewhere_and_empty_steps_report_progress()
    {
        using (var folder = new TestFolder())
        {
            var source = folder.File("ManicTime.sdf", "old database");
            using (File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                FileHelper.CopyAsync(source, folder.File("copy.sdf"), true, null, CancellationToken.None).Wait();
            Assert.Equal("old database", File.ReadAllText(folder.File("copy.sdf")));
        }
        new ProgressReport().GetReporter(0, 1)(0);
    }
}
