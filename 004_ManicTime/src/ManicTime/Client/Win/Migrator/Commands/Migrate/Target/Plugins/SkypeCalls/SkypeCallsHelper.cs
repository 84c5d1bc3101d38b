/*
 * Sets the target schema name to a fixed value and always succeeds.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
	public static class SkypeCallsHelper
	{
		public static bool MigrateTargetValues(out string schemaName)
		{
			schemaName = "ManicTime/SkypeCalls";
			return true;
		}
	}
}
