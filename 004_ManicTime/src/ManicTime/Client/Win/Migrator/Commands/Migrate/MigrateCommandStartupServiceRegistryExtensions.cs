/*
 * Registers the four startup services the migrate command needs, in the listed order, and returns
 * the same registry so further calls can be chained.
 */
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	public static class MigrateCommandStartupServiceRegistryExtensions
	{
		public static IStartupServiceRegistry AddMigrateCommandStartupServices(this IStartupServiceRegistry startupServiceRegistry) {
			return startupServiceRegistry
				   .Add<MigrateConfigurationStartupService>()
				   .Add<StorageConfigurationService>()
				   // ReSharper disable once RedundantTypeArgumentsOfMethod
				   .Add<DatabaseInitializationService>()
				   .Add<MigrationStartupService>();
		}
	}
}
