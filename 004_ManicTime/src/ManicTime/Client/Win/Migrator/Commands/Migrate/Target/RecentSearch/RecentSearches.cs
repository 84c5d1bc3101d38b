/*
 * Wraps the array of recent searches that is stored as one document.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
	public class RecentSearches
	{
		public RecentSearch[] Searches { get; set; }

		public RecentSearches(RecentSearch[] searches)
		{
			this.Searches = searches;
		}
	}
}
