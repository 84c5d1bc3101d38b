/*
 * Turns an auto-tag timeline's serialized plugin text into a target property dictionary and always
 * reports success.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
	public static class AutoTagTimelineHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var data = Source.Plugins.PluginTextData.Deserialize(textData);

			// ApplyOrder, SourceTimeline and RunType are copied as read, while AutoReprocess
			// becomes 30 when the source value is null.
			properties = new Dictionary<string, object>
			{
				{"ApplyOrder", data.ApplyOrder},
				{"SourceTimeline", data.SourceTimeline},
				{"RunType", data.RunType},
				{"AutoReprocess", data.AutoReprocess ?? 30},
			};

			// The keep-minutes and nullable matching settings are added only when present, so a
			// null source value leaves its key absent instead of storing null.
			if (data.TagKeepMinutesAmbiguous != null) properties["TagKeepMinutesAmbiguous"] = data.TagKeepMinutesAmbiguous;
			if (data.TagKeepMinutesWithAnd != null) properties["TagKeepMinutesWithAnd"] = data.TagKeepMinutesWithAnd;
			if (data.TagKeepMinutesWithOr != null) properties["TagKeepMinutesWithOr"] = data.TagKeepMinutesWithOr;
			if (data.NullableCaseSensitive2 != null) properties["NullableCaseSensitive2"] = data.NullableCaseSensitive2;
			if (data.NullableInvertMatching2 != null) properties["NullableInvertMatching2"] = data.NullableInvertMatching2;

			return true;
		}
	}
}
