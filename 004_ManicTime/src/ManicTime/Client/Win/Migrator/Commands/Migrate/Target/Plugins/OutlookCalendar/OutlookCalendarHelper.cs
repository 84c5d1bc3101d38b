/*
 * Copies the public and shared calendar inclusion flags from the deserialized plugin text into a
 * target property dictionary, always returning true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
	public static class OutlookCalendarHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var data = Source.Plugins.PluginTextData.Deserialize(textData);

			properties = new Dictionary<string, object>
			{
				{"IncludePublicCalendars",data.IncludePublicCalendars},
				{"IncludeSharedCalendars",data.IncludeSharedCalendars},
			};

			return true;
		}
	}
}
