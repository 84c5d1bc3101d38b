/*
 * Copies the geocode-addresses and high-precision settings from the deserialized plugin text into
 * a target property dictionary, always returning true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
	public static class MovesHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var data = Source.Plugins.PluginTextData.Deserialize(textData);

			properties = new Dictionary<string, object>
			{
				{"GeocodeAddresses",data.GeocodeAddresses},
				{"UseHighPrecision",data.UseHighPrecision},
			};

			return true;
		}
	}
}
