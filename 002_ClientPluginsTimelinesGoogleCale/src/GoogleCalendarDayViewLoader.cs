/*
 * Loads Google Calendar events for several timelines on a background task and reports each
 * timeline through the callback as soon as it finishes. A failure in one timeline is reported with
 * a null result and its exception, and the loop goes on to the next. Results always carry an empty
 * folder list. The timestamp values in the incoming dictionary are not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete runs on a thread-pool thread rather
            // than the caller's thread. The callback may therefore be invoked once per timeline.
            Task.Run(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // Builds a one-entry dictionary mapping this timeline to its events
                            // and an empty Folder array. A failed cast to GoogleCalendarTimeline
                            // or a failing import lands in the catch below.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(_googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)t).UserId, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)t).CalendarsToShow, fromLocalTime, toLocalTime), new Folder[0], null)), null);
                        }
                        catch (Exception exception)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // This is reached if an error escapes the per-timeline handling, for example
                    // when onLoadComplete throws inside the inner catch. It reports every timeline
                    // with a null result, including timelines already reported.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), exception);
                }
            });
        }
    }
}
