/*
 * Loads calendar events for the day view on a thread-pool task, querying OutlookCalendarImporter
 * once per requested timeline over the same local time window. Results go to onLoadComplete once
 * per timeline, each call carrying a one-entry dictionary, so the caller gets results as they
 * arrive and is called from a background thread. BeginLoad returns at once, before any event is
 * read.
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

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            Task.Run(() =>
            {
                try
                {
                    // The inner try keeps a failure in one timeline from stopping the rest; that
                    // timeline is reported with a null result and its exception.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var ocTimeline = (OutlookCalendarTimeline)timeline;
                            var activities = OutlookCalendarImporter.GetEvents(
                                ocTimeline.OutlookCalendars,
                                ocTimeline.UseCategories,
                                () => timelineEntityFactory.Create<Group>(ocTimeline),
                                () => timelineEntityFactory.Create<Activity>(ocTimeline),
                                fromLocalTime,
                                toLocalTime);
                            // The result carries the events, an empty folder array and null for
                            // the third argument.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(
                                    x => x,
                                    x => new DayViewLoadResult(
                                        activities,
                                        new Folder[0],
                                        null)),
                                null);
                        }
                        catch (Exception ex)
                        {
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(
                                    x => x,
                                    x => (DayViewLoadResult)null),
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when an error escapes the per-timeline handler; every key is
                    // then reported with a null result, including timelines already reported as
                    // loaded.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(
                            x => x,
                            x => (DayViewLoadResult)null),
                        ex);
                }
            });
        }
    }
}
