using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins
{
    /// <summary>The settings that a timeline plug-in kept as JSON in its timeline's text data, read by name.</summary>
    public static class PluginTextData
    {
        public static dynamic Deserialize(string textData) => JsonConvert.DeserializeObject(textData ?? "{}");
    }
}
