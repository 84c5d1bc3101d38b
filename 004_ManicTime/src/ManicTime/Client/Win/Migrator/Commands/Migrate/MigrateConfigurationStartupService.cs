/*
 * Migrates an SDF database to SQLite as a startup step. StartAsync works out the source,
 * destination and temp paths from global settings, and fails if the source file is missing. It
 * then registers a MigrateConfiguration in the container, validates the source, and converts the
 * source into a temp file. Finally it saves a SQLite connection string for the temp destination
 * path into the settings. StopAsync uses the paths StartAsync stored. When
 * MigrationResult.Completed is set, it copies the temp destination into the data directory, and it
 * deletes the source only if no DatabasePath setting was given.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	public class MigrateConfigurationStartupService : IStartupService
	{
		private const string sourceDatabaseFileName = "ManicTime.sdf";
		private const string destinationDatabaseFileName = "ManicTimeCore.db";

		private readonly GlobalAppSettings appSettings;
		private readonly ISqliteConnectionStringFactory sqliteConnectionStringFactory;
		
		private readonly IContainer container;
		private readonly ProgressReport progressReport;
		private readonly TempFileHandler tempFileHandler;

		/// <summary>
		/// These paths are filled by StartAsync and read by StopAsync, so StopAsync depends on
		/// StartAsync having computed them.
		/// </summary>
		private string sourceDatabasePath;

		private string destinationDatabasePath;
		private string tempDatabasePath;
		private string databasePassword;
		private string tempDestinationDatabasePath;

		public MigrateConfigurationStartupService(GlobalAppSettings appSettings, ISqliteConnectionStringFactory sqliteConnectionStringFactory,
			IContainer container, ProgressReport progressReport, TempFileHandler tempFileHandler) {
			this.appSettings = appSettings;
			this.sqliteConnectionStringFactory = sqliteConnectionStringFactory;
			this.container = container;
			this.progressReport = progressReport;
			this.tempFileHandler = tempFileHandler;
		}

		public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) {
			var globalSettings = appSettings.Snapshot;

			var settingValue = globalSettings["DatabasePath"];
			var databaseFileName = settingValue != null ? settingValue.ToString() : null;
			// When the DatabasePath setting is absent, the default ManicTime.sdf in the data
			// directory is migrated.
			databaseFileName = databaseFileName ?? sourceDatabaseFileName;

			sourceDatabasePath = Path.Combine(globalSettings.GetDataDirectory(), databaseFileName);
			tempDatabasePath = Path.Combine(globalSettings.GetTempDirectory(), GetTempDatabaseFileName(databaseFileName));
			destinationDatabasePath = Path.Combine(globalSettings.GetDataDirectory(), destinationDatabaseFileName);
			tempDestinationDatabasePath = Path.Combine(globalSettings.GetTempDirectory(), GetTempDatabaseFileName(destinationDatabaseFileName));

			var passwordValue = globalSettings["DatabasePassword"];
			databasePassword = passwordValue != null ? passwordValue.ToString() : null;

			// Fails before anything is registered or written when the source file is missing.
			if (!File.Exists(sourceDatabasePath)) {
				MigratorConsoleWriter.Write(new ConsoleEntry.Error($"Source database file not found at path: {sourceDatabasePath}"));
				return StartupServiceStartResult.Failed;
			}

			var migrateConfiguration = new MigrateConfiguration(sourceDatabasePath, databasePassword);
			MigratorConsoleWriter.Write(new ConsoleEntry.Info("Validating source database"));
			var containerBuilder = new ContainerBuilder();
			containerBuilder.RegisterInstance(migrateConfiguration);
			// Adds the configuration to the existing container so that later resolves can get it.
			containerBuilder.Update(container);

			// Runs before any temp directory or file is created; no result is read back here.
			ValidateMigrationAbility(migrateConfiguration, cancellationToken);

			using (OperationScope.Start("Migrating Data", null)) {
				// The reporter's total is the source file's size in bytes.
				var onProgress = progressReport.GetReporter(new FileInfo(sourceDatabasePath).Length, 1);
				// The temp directory has to exist before the migrator writes the temp database
				// into it.
				if (!Directory.Exists(globalSettings.GetTempDirectory())) {
					Directory.CreateDirectory(globalSettings.GetTempDirectory());
				}

				await SourceSdfDatabaseMigrator.ProcessAsync(sourceDatabasePath, tempDatabasePath, true, onProgress, cancellationToken).ConfigureAwait(false);
			}
			// A cancellation after the conversion stops the method before the settings are
			// changed.
			cancellationToken.ThrowIfCancellationRequested();

			// Clears any file left at the temp destination path.
			if (File.Exists(tempDestinationDatabasePath)) {
				File.Delete(tempDestinationDatabasePath);
			}

			var connectionString = sqliteConnectionStringFactory.Create(tempDestinationDatabasePath, "", true);

			// The updater is fetched without cancellation, but saving honours the caller's token.
			using (var updater = await appSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false)) {
				updater.Set("DatabaseType", "Sqlite");
				updater.Set("ConnectionString", connectionString);
				await updater.SaveAsync(cancellationToken).ConfigureAwait(false);
			}

			return StartupServiceStartResult.Success;
		}

		private void ValidateMigrationAbility(MigrateConfiguration migrateConfiguration, CancellationToken cancellationToken) {
			SdfDatabaseValidator.Validate(
				SdfConnectionStringBuilder.Build(migrateConfiguration.SourceDatabasePath, migrateConfiguration.DatabasePassword),
				cancellationToken);
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			// MigrationResult.Completed is set outside this class, and it alone decides whether
			// the result is copied. File.Copy without overwrite throws if ManicTimeCore.db already
			// exists.
			if (MigrationResult.Completed)
			{
				var globalSettings = appSettings.Snapshot;
				MigratorConsoleWriter.Write(new ConsoleEntry.Info("Copying migrated database"));
				File.Copy(tempDestinationDatabasePath, destinationDatabasePath);
				// The source is deleted only when it came from the default file name, not from a
				// configured DatabasePath.
				if (string.IsNullOrEmpty((string)globalSettings["DatabasePath"]))
				{
					MigratorConsoleWriter.Write(new ConsoleEntry.Info("Deleting source database"));
					File.Delete(sourceDatabasePath);
				}
				MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migration finished"));
			}

			// Progress is marked complete whether or not the migration completed.
			progressReport.ReportCompleted();

			return Task.FromResult(true);
		}

		private string GetTempDatabaseFileName(string fileName) {
			// The "-temp" suffix goes after the unique name, after the file's extension.
			return tempFileHandler.GetUniqueFileName(fileName) + "-temp";
		}
	}
}
