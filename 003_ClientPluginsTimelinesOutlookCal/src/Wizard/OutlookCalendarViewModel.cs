namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>Texts of the Outlook calendar wizard.</summary>
    public static class OutlookCalendarViewModel
    {
        public const string OutlookCalendarTimelineType = "Outlook calendar";
    }
}
