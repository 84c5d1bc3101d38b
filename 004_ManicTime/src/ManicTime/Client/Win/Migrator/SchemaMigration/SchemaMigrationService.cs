using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage;

namespace Finkit.ManicTime.Client.Win.SchemaMigration
{
    /// <summary>Brings the tables of the target database (the ManicTimeDbFilePath setting) up to the current schema.</summary>
    public class SchemaMigrationService : IStartupService
    {
        private readonly GlobalAppSettings appSettings;

        public SchemaMigrationService(GlobalAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var filePath = appSettings.Snapshot.Get<string>("ManicTimeDbFilePath");
            if (string.IsNullOrEmpty(filePath))
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Error("The target database is not set: ManicTimeDbFilePath"));
                return Task.FromResult(StartupServiceStartResult.Failed);
            }

            var versions = TargetDatabaseSchema.Upgrade(filePath);
            MigratorConsoleWriter.Write(new ConsoleEntry.Info($"Schema upgraded by {versions} version(s): {filePath}"));
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
