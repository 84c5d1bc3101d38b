/*
 * Reads the Data object of the deserialized plugin text and copies its endpoint filter, account
 * type, account id and HTTP flag into a target property dictionary, always returning true.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
	public static class ExchangeCalendarHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var exchangeCalendarTextData = Source.Plugins.PluginTextData.Deserialize(textData);

			properties = new Dictionary<string, object>
			{
				{"FilterByEndpoint", exchangeCalendarTextData.Data.FilterByEndpoint},
				{"AccountType", exchangeCalendarTextData.Data.AccountType},
				{"AccountId", exchangeCalendarTextData.Data.AccountId},
				{"ExchangeServerUsesHttp", exchangeCalendarTextData.Data.ExchangeServerUsesHttp},
			};

			return true;
		}
	}
}
