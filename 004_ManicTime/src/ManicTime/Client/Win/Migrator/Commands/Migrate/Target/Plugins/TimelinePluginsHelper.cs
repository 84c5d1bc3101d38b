/*
 * Chooses the target values for one source timeline by its source type name. Defaults are set
 * first: the given key, the source type name as schema, the source address, and null properties.
 * The matching plugin helper then overwrites only the outputs it is handed, and its result is
 * returned. A source type with no matching case keeps every default and returns true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
	public static class TimelinePluginsHelper
	{
		public static bool MigrateTargetValues(Source.SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, out string viewTimelineKey, out string sourceAddress, out string schemaName, out Dictionary<string, object> properties)
		{
			viewTimelineKey = timelineKey;
			schemaName = sourceTimeline.TypeName;
			sourceAddress = sourceTimeline.SourceAddress;
			// Stays null unless a property-producing plugin replaces it.
			properties = null;

			switch (sourceTimeline.SourceTypeName)
			{
				case "ManicTime/OutlookCalendar-v3":
					return OutlookCalendar.OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
				case "ManicTime/Moves-v2":
					return Moves.MovesHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
				case "ManicTime/GoogleCalendarData":
					return GoogleCalendar.GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out viewTimelineKey, out properties);
				case "ManicTime/SkypeCalls":
					return SkypeCalls.SkypeCallsHelper.MigrateTargetValues(out schemaName);
				case "ManicTime/ExchangeCalendar":
					return ExchangeCalendar.ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
				case "ManicTime/ServerTimeline":
					// Of the cases here, only this one can return false, when the server address
					// cannot be remapped or its key is already taken.
					return ServerTimeline.ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
				case "ManicTime/ExchangeConversationHistoryCalls":
					return ExchangeConversationHistoryCalls.ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
				case "ManicTime/AutoTagTimeline":
					return AutoTagTimeline.AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
			}

			return true;
		}
	}
}
