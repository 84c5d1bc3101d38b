/*
 * Converts a FreshBooks tag source's stored settings from the source layout to the target layout.
 * MigrateDocument reads the document's dynamic settings as SourceFreshBooksTagSourceSettings and
 * copies each value into FreshBooksTagSourceSettings. It also turns the per-project daily time
 * entry records from the source database into documents keyed by a "date_projectId" index, then
 * writes the new settings back into the same document. FreshBooksDailyTimeEntryPerProjectDocument
 * splits that index back into its date and project id.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    using System.Threading;
    using Newtonsoft.Json;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
    using System;
    using System.Globalization;
    using System.Linq;

    public class FreshBooksDailyTimeEntryPerProjectDocument
    {
        private string[] pluginOwnedTimeEntryIds;

        /// <summary>
        /// Holds the composite key "yyyy-MM-dd_projectId" that GetDate and GetProjectId split on
        /// the first underscore.
        /// </summary>
        private string index;

        public string[] PluginOwnedTimeEntryIds { get => pluginOwnedTimeEntryIds; set => pluginOwnedTimeEntryIds = value; }
        
        public string Index { get => index; set => index = value; }

        public DateTime GetDate()
        {
            // Takes the text before the first '_' and parses it with the current culture, while
            // CreateIndex always writes invariant yyyy-MM-dd text.
            return DateTime.Parse(this.Index.Split(new char[] { '_' })[0]);
        }

        public int GetProjectId()
        {
            // Takes the text after the first '_', so the project id must be plain integer text
            // here, even though CreateIndex accepts any string.
            return int.Parse(this.Index.Split(new char[] { '_' })[1]);
        }

        public static string CreateIndex(string projectId, DateTime date)
        {
            return string.Concat(date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "_", projectId);
        }

        public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(string projectId, DateTime date)
        {
            // Starts with an empty id array, so callers can read PluginOwnedTimeEntryIds without a
            // null check.
            return new FreshBooksDailyTimeEntryPerProjectDocument() 
            {
                PluginOwnedTimeEntryIds = new string[] {} ,
                Index = FreshBooksDailyTimeEntryPerProjectDocument.CreateIndex(projectId, date),
            };
        }
    }
    
    public static class FreshBooksHelper 
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            // Serializing the dynamic settings and deserializing them again is how the untyped
            // settings become a typed object to read from.
            var settings = (SourceFreshBooksTagSourceSettings)JsonConvert.DeserializeObject(
                 JsonConvert.SerializeObject(document.Settings),
                 typeof(SourceFreshBooksTagSourceSettings));

            var timeEntriesPerProjectAndDay = sourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken);

            var newSettings = new FreshBooksTagSourceSettings
            {
                FreshBooksOAuthCredentials = settings.FreshBooksOAuthCredentials,
                ProjectModelItems = settings.ProjectModelItems,
                LastWorkUpdateFrom = settings.LastWorkUpdateFrom,
                LastWorkUpdateTo = settings.LastWorkUpdateTo,
                EnableRounding = settings.EnableRounding,
                NeverRoundToZero = settings.NeverRoundToZero,
                RoundingPrecisionInMinutes = settings.RoundingPrecisionInMinutes,
                RoundingOption = settings.RoundingOption,
                GroupByOption = settings.GroupByOption,
                Documents = timeEntriesPerProjectAndDay.Select(item => new FreshBooksDailyTimeEntryPerProjectDocument
                {
                    PluginOwnedTimeEntryIds = item.PluginOwnedTimeEntryIds,
                    Index = item.Date + "_" + item.ProjectId,
                }).ToArray(),
            };

            // The input document is changed in place and returned, so the caller sees the new
            // settings on the same instance.
            document.Settings = JsonConvert.SerializeObject(newSettings).ToDynamicObject();

            return document;
        }
    }
}
