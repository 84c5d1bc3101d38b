using System.Resources;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The plug-in's own texts, from Properties/Resources.resx.</summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("ClientPlugins.Timelines.ExchangeCalendar.Properties.Resources", typeof(Resources).Assembly);
    }
}
