/*
 * Remaps a server timeline's address, a schema id and timeline key joined by a semicolon, onto the
 * target schema id: "5;abc" with 5 mapped to 12 becomes "12;abc".
 */
using System.Linq;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
	public static class ServerTimelineHelper
	{
		public static bool MigrateTargetValues(Source.SourceTimeline sourceTimeline, out string timelineKey, out string sourceAddress, MigrationInfo migrationInfo)
		{
			timelineKey = null;
			sourceAddress = sourceTimeline.SourceAddress;

			var sourceData = sourceAddress.Split(';');

			// Any early false keeps the original address.
			if (sourceData.Length != 2)
				return false;

			if (!int.TryParse(sourceData[0], out var fromSchemaId))
				return false;

			if (!migrationInfo.FromSchemaIdToToSchemaIdDictionary.TryGetValue(fromSchemaId, out var toSchemaId))
				return false;

			var viewTimelineKey = sourceData[1];
			timelineKey = viewTimelineKey;

			// A key already used by a mapped target timeline fails, though timelineKey stays set.
			if (migrationInfo.SourceTimelineIdToTargetTimelineMap.Values.Any(x => x.TimelineKey == viewTimelineKey))
				return false;

			sourceAddress = $"{toSchemaId};{timelineKey}";
			return true;
		}
	}
}
