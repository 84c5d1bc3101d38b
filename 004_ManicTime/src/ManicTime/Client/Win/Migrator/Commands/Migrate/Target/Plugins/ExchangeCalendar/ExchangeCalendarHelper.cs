using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
	public static class ExchangeCalendarHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var exchangeCalendarTextData = ExchangeCalendarTextDataDtoHelper.Deserialize(textData);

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
