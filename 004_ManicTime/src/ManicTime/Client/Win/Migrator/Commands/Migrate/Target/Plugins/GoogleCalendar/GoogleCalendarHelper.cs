/*
 * Maps Google calendar plugin text to target values and always returns true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
	public static class GoogleCalendarHelper
	{
		public static bool MigrateTargetValues(string textData, out string viewTimelineKey, out Dictionary<string, object> properties)
		{
			var data = Source.Plugins.PluginTextData.Deserialize(textData);

			// The key comes from the deserialized text, replacing the default key the dispatcher
			// passed in before the call.
			viewTimelineKey = data.TimelineKey;

			properties = new Dictionary<string, object>
			{
				{"OAuthTokens",data.OAuthTokens},
				{"Frequency",data.Frequency},
			};

			return true;
		}
	}
}
