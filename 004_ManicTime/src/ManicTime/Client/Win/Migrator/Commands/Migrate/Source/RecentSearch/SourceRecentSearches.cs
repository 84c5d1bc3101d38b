/*
 * Holds a sequence of recent searches made of SourceRecentSearch items.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    using System.Collections.Generic;

    public partial class SourceRecentSearches
    {
        /// <summary>
        /// Because this is an IEnumerable, the value may not be a list or an array.
        /// </summary>
        public IEnumerable<SourceRecentSearch> Searches { get; set; }
    }
}
