/*
 * Holds settings for a FreshBooks tag source: OAuth credentials, the projects to use, an optional
 * window of last work updates, rounding options and a grouping choice. The properties are all
 * plain get/set with no checks, so any mix of values can be stored.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    using System;
    using Finkit.ManicTime.Shared.TimeSheet;

    public class SourceFreshBooksTagSourceSettings
    {
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }
        
        public FreshBooksProjectDto[] ProjectModelItems { get; set; }
        
        /// <summary>
        /// Both ends of the window are nullable, so either one can be left open.
        /// </summary>
        public DateTime? LastWorkUpdateFrom { get; set; }
        
        public DateTime? LastWorkUpdateTo { get; set; }

        public bool EnableRounding { get; set; }
        
        public bool NeverRoundToZero { get; set; }

        /// <summary>
        /// The type allows any int here, including zero or a negative value.
        /// </summary>
        public int RoundingPrecisionInMinutes { get; set; }
        
        public RoundingOption RoundingOption { get; set; }

        public FreshBooksSyncGroupOption GroupByOption { get; set; } 
    }
}
