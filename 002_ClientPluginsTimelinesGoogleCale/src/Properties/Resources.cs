using System.Resources;

namespace ClientPlugins.Timelines.GoogleCalendar.Properties
{
    /// <summary>The plug-in's own texts, from Properties/Resources.resx.</summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("ClientPlugins.Timelines.GoogleCalendar.Properties.Resources", typeof(Resources).Assembly);

        internal static string TimelineTitle_GoogleCalendar => ResourceManager.GetString(nameof(TimelineTitle_GoogleCalendar));

        internal static string AddGoogleCalendarTimelinePage_NoCalendarSelected => ResourceManager.GetString(nameof(AddGoogleCalendarTimelinePage_NoCalendarSelected));

        internal static string FieldCannotBeEmpty => ResourceManager.GetString(nameof(FieldCannotBeEmpty));
    }
}
