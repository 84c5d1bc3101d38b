/*
 * Holds Google Calendar plugin data: a group colour, a timeline key and the calendars to show.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    using System;

    [Serializable]
    public class GoogleCalendarTextData
    {
        /// <summary>
        /// Colour is kept as a plain int.
        /// </summary>
        public int GroupColor { get; set; }
        
        public string TimelineKey { get; set; }
        
        public string[] CalendarsToShow { get; set; }
    }
}
