/*
 * Holds one calendar event in a plain form and builds it from a Google Calendar API Event.
 * FromGoogleEvent treats an event as all-day when its start has no DateTime, and then takes both
 * start and end from the date-only strings instead.
 */
using System;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        private string id;
        private DateTime startTime;
        private DateTime endTime;
        private string summary;
        private string description;
        private string location;
        private bool isAllDay;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public string Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        public bool IsAllDay
        {
            get { return isAllDay; }
            set { isAllDay = value; }
        }

        /// <summary>
        /// The googleEvent argument and its Start and End must be non-null, since they are
        /// dereferenced without checks. IsAllDay looks only at Start.DateTime. For an all-day
        /// event, DateTime.Parse reads Start.Date and End.Date using the current culture and yields
        /// midnight of each date.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            return new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null,
                StartTime = googleEvent.Start.DateTime ?? DateTime.Parse(googleEvent.Start.Date),
                EndTime = googleEvent.End.DateTime ?? DateTime.Parse(googleEvent.End.Date)
            };
        }
    }
}
