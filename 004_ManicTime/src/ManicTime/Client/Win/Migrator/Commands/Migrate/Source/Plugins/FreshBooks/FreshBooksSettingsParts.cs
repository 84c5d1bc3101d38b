using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>The FreshBooks sign-in as the plug-in saved it; carried over as it is.</summary>
    public class FreshBooksOAuthCredentials
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }

    /// <summary>A FreshBooks project as the plug-in saved it; carried over as it is.</summary>
    public class FreshBooksProjectDto
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public static class FreshBooksPlugin
    {
        /// <summary>The name under which the FreshBooks plug-in kept its data.</summary>
        public const string PluginName = "FreshBooks";
    }
}
