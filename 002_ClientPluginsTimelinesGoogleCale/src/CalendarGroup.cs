/*
 * Groups one calendar's id, title, color and events; GoogleCalendarImporter turns each group into
 * one activity group.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        private string id;
        private string title;
        /// <summary>
        /// Copied unchanged into the plugin Group's Color by the importer.
        /// </summary>
        private int color;
        /// <summary>
        /// Enumerated by the importer without a null check, so it must be set before import.
        /// </summary>
        private CalendarEvent[] calendarEvents;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public int Color
        {
            get { return color; }
            set { color = value; }
        }

        public CalendarEvent[] CalendarEvents
        {
            get { return calendarEvents; }
            set { calendarEvents = value; }
        }
    }
}
