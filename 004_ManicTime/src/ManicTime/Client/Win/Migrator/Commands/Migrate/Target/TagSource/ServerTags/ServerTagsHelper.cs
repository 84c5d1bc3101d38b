/*
 * Migrates a server tag source document only when it belongs to the server user being migrated.
 * When the user ids match, all old settings are dropped and replaced by a fresh
 * ServerTagSourceSettings.
 */
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    using Newtonsoft.Json;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
    using ManicTime.Client.Win.Migrator.Infrastructure;

    public static class ServerTagsHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(
            SourceTagSourceInstanceDocument document, MigrationInfo migrationInfo)
        {
            var settingsObject = (SourceServerTagSourceSettings)JsonConvert.DeserializeObject(
                JsonConvert.SerializeObject(document.Settings),
                typeof(SourceServerTagSourceSettings));
            
            if (migrationInfo.ServerUserId != settingsObject.UserId)
            {
                // Returns null for another user's tag source, so callers must check for null.
                return null;
            }

            // Built from an empty string, so nothing from the old settings carries over.
            ServerTagSourceSettings migratedSettings = new ServerTagSourceSettings(string.Empty);
            document.Settings = JsonConvert.SerializeObject(migratedSettings).ToDynamicObject();

            return document;
        }
    }
}
