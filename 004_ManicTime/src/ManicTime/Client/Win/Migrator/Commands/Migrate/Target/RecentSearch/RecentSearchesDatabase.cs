/*
 * Stores a RecentSearches object as a document in the given document database. The constructor
 * registers the RecentSearches document type with that database, so SaveAsync relies on an
 * instance built through it.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
	public class RecentSearchesDatabase
	{
		private readonly DocumentDatabase documentDatabase;

		public RecentSearchesDatabase(DocumentDatabase documentDatabase)
		{
			this.documentDatabase = documentDatabase;
			this.documentDatabase.Configure<RecentSearches>(DocumentConfiguration.Create<RecentSearches>());
		}

		public async Task SaveAsync(RecentSearches recentSearches, CancellationToken cancellationToken)
		{
			await documentDatabase.CreateAsync(recentSearches, cancellationToken)
				.ConfigureAwait(false);
		}
	}
}
