namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>A calendar of the account as the wizard lists it; Selected when the timeline shows it.</summary>
    public class GoogleCalendarListItem
    {
        public bool Enabled { get; set; }

        public bool Selected { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Color { get; set; }
    }
}
