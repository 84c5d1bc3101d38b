
/*
 * Holds the source database path and its password as read-only values. The migrate startup service
 * builds one instance and registers it in the container.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	public class MigrateConfiguration
	{
		private readonly string sourceDatabasePath;
		private readonly string databasePassword;

		public string SourceDatabasePath { get { return sourceDatabasePath; } }

		public string DatabasePassword { get { return databasePassword; } }

		public MigrateConfiguration(string sourceDatabasePath, string databasePassword) {
			this.sourceDatabasePath = sourceDatabasePath;
			this.databasePassword = databasePassword;
		}
	}
}
