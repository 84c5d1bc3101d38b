/*
 * Copies the account type and account id from the Data object of the deserialized plugin text into
 * a target property dictionary, always returning true.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
	public static class ExchangeConversationHistoryCallsHelper
	{
		public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
		{
			var exchangeConversationHistoryCallsTextData = Source.Plugins.PluginTextData.Deserialize(textData);

			properties = new Dictionary<string, object>
			{
				{"AccountType", exchangeConversationHistoryCallsTextData.Data.AccountType},
				{"AccountId", exchangeConversationHistoryCallsTextData.Data.AccountId},
			};

			return true;
		}
	}
}
