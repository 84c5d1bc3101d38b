/*
 * Lists a Google Calendar timeline's activities over a range of integer dates by asking the
 * importer for one day of events at a time. It is a lazy iterator, so no import runs until the
 * caller enumerates it. Days are walked from the last date back to the first.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The range is inclusive at both ends and counts down: startDate 10 and endDate 12
            // give days 12, 11, 10. If startDate is greater than endDate, nothing is yielded.
            for (int date = endDate; date >= startDate; date--)
            {
                // Each window runs from ToDateTime(date) to ToDateTime(date + 1). The timeline is
                // cast to GoogleCalendarTimeline, so any other type throws when enumerated. The
                // factories are passed as lambdas so the importer can create Group and Activity
                // entities bound to this timeline.
                foreach (var activity in _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).UserId, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)timeline).CalendarsToShow, DateConverter.ToDateTime(date), DateConverter.ToDateTime(date + 1)))
                {
                    yield return activity;
                }
            }
        }
    }
}
