/*
 * Holds the settings of a migrated FreshBooks tag source: OAuth credentials, project list, last
 * update range, rounding options, grouping, and the per-project daily time entry documents.
 * FreshBooksHelper.MigrateDocument fills it field by field from the source settings and serializes
 * it to JSON, where the public properties carry the values.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using Finkit.ManicTime.Shared.TimeSheet;
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksTagSourceSettings
    {
        private FreshBooksOAuthCredentials freshBooksOAuthCredentials;
        private FreshBooksProjectDto[] projectModelItems;
        /// <summary>
        /// Nullable, so a source with no recorded update range keeps null after migration instead
        /// of a default date.
        /// </summary>
        private DateTime? lastWorkUpdateFrom;
        private DateTime? lastWorkUpdateTo;
        private bool enableRounding;
        private bool neverRoundToZero;
        /// <summary>
        /// Copied as a whole number of minutes with no range check during migration.
        /// </summary>
        private int roundingPrecisionInMinutes;
        private RoundingOption roundingOption;
        private FreshBooksSyncGroupOption groupByOption;
        /// <summary>
        /// Each entry's Index pairs a date with a project id, and PluginOwnedTimeEntryIds lists the
        /// time entry ids stored for that pair.
        /// </summary>
        private FreshBooksDailyTimeEntryPerProjectDocument[] documents;

        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get => freshBooksOAuthCredentials; set => freshBooksOAuthCredentials = value; }

        public FreshBooksProjectDto[] ProjectModelItems { get => projectModelItems; set => projectModelItems = value; }

        public DateTime? LastWorkUpdateFrom { get => lastWorkUpdateFrom; set => lastWorkUpdateFrom = value; }
        
        public DateTime? LastWorkUpdateTo { get => lastWorkUpdateTo; set => lastWorkUpdateTo = value; }

        public bool EnableRounding { get => enableRounding; set => enableRounding = value; }
        
        public bool NeverRoundToZero { get => neverRoundToZero; set => neverRoundToZero = value; }
        
        public int RoundingPrecisionInMinutes { get => roundingPrecisionInMinutes; set => roundingPrecisionInMinutes = value; }
        
        public RoundingOption RoundingOption { get => roundingOption; set => roundingOption = value; }
        
        public FreshBooksSyncGroupOption GroupByOption { get => groupByOption; set => groupByOption = value; }

        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents { get => documents; set => documents = value; }
    }
}
