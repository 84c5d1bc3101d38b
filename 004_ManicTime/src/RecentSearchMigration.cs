/*
 * Converts recent searches read from the source database into the target form. Each search's
 * source timeline id is replaced with the target timeline key recorded in MigrationInfo. This
 * relies on SourceTimelineIdToTargetTimelineMap having been filled before this runs.
 */
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using Finkit.ManicTime.Shared.Helpers;

internal class RecentSearchMigration
{
	public static ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch.RecentSearches MigrateRecentSearches(
		SourceDatabaseReader sourceDatabaseReader,
		MigrationInfo migrationInfo,
		CancellationToken cancellationToken)
	{
		SourceRecentSearches recentSearchesSource = sourceDatabaseReader.GetRecentSearches(cancellationToken);

		// When the source has no stored searches, the result is null rather than an empty
		// RecentSearches.
		if (recentSearchesSource == null)
			return null;

		var recentSearchesTarget = recentSearchesSource.Searches
			.Select(sourceRecentSearch =>
			{
				ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.ViewTimeline viewTimelineTarget = migrationInfo.SourceTimelineIdToTargetTimelineMap
					.GetValueOrDefault(sourceRecentSearch.TimelineId);
				// Searches whose timeline has no target are dropped. For example, three searches
				// with one unmapped timeline produce a result of two.
				if (viewTimelineTarget == null)
					return null;

				return new RecentSearch(
					sourceRecentSearch.SearchText,
					viewTimelineTarget.TimelineKey);
			})
			.Where(x => x != null)
			.ToArray();

		return new ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch.RecentSearches(recentSearchesTarget);
	}
}
