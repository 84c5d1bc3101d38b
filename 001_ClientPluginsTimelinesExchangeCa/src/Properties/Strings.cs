namespace ClientPlugins.Timelines.ExchangeCalendar.Properties
{
    /// <summary>The translation keys of the plug-in's texts.</summary>
    public static class Strings
    {
        public const string ManicTime_Plugin_ExchangeCalendar_Name = "ManicTime.Plugin.ExchangeCalendar.Name";

        public const string ManicTime_AddCalendarTimeline_IntroductionLabel = "ManicTime.AddCalendarTimeline.IntroductionLabel";

        public const string ManicTime_AddCalendarTimeline_Title = "ManicTime.AddCalendarTimeline.Title";
    }
}
