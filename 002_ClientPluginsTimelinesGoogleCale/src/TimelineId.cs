namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>The type and schema names of the Google calendar timeline.</summary>
    public static class TimelineId
    {
        public const string GoogleCalendar = GoogleCalendarLoaderPlugin.TimelineTypeName;

        public const string GoogleCalendarSchema = GoogleCalendarLoaderPlugin.TimelineTypeName;
    }
}
