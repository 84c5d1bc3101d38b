using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using Mono.Data.Sqlite;
using Shared.Storage.Sqlite;

namespace Shared.Storage
{
    /// <summary>Points the storage at the database that the settings name: the file of the SQLite connection string becomes ManicTimeDbFilePath.</summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings appSettings;

        public StorageConfigurationService(GlobalAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = appSettings.Snapshot;
            using (var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
            {
                updater.Set("ManicTimeDbFilePath", SqliteConnectionStringFactory.GetFilePath(snapshot.Get<string>("ConnectionString")));
                await updater.SaveAsync(cancellationToken).ConfigureAwait(false);
            }
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }

    /// <summary>The tables of the target database, by schema version.</summary>
    public static class TargetDatabaseSchema
    {
        public static readonly string[] Versions =
        {
            "CREATE TABLE IF NOT EXISTS Documents (Type TEXT NOT NULL, Id INTEGER NOT NULL, Key TEXT, Json TEXT NOT NULL, Timestamp TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL, PRIMARY KEY (Type, Id));" +
            "CREATE TABLE IF NOT EXISTS Sequences (Name TEXT PRIMARY KEY, Value INTEGER NOT NULL);"
        };

        /// <summary>Runs the versions that the file has not had yet; returns the versions run.</summary>
        public static int Upgrade(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            using (var connection = new SqliteConnection(new SqliteConnectionStringFactory().Create(filePath, null, true)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    long version;
                    using (var command = new SqliteCommand("PRAGMA user_version", connection, transaction))
                        version = (long)command.ExecuteScalar();
                    for (var i = (int)version; i < Versions.Length; i++)
                    {
                        using (var command = new SqliteCommand(Versions[i], connection, transaction))
                            command.ExecuteNonQuery();
                    }
                    using (var command = new SqliteCommand("PRAGMA user_version = " + Versions.Length, connection, transaction))
                        command.ExecuteNonQuery();
                    transaction.Commit();
                    return Versions.Length - (int)version;
                }
            }
        }
    }
}

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>Creates the target database file with its tables.</summary>
    public class DatabaseInitializationService : IStartupService
    {
        private readonly GlobalAppSettings appSettings;

        public DatabaseInitializationService(GlobalAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            TargetDatabaseSchema.Upgrade(appSettings.Snapshot.Get<string>("ManicTimeDbFilePath"));
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
