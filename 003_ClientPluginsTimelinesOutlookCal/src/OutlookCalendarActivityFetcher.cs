/*
 * Lists a calendar timeline's events for a range of days by querying OutlookCalendarImporter one
 * day at a time and yielding the results lazily, newest day first.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // startDate and endDate are whole OLE Automation day numbers and both ends are
            // included; if startDate is greater than endDate nothing is yielded.
            for (var day = endDate; day >= startDate; day--)
            {
                var ocTimeline = (OutlookCalendarTimeline)timeline;
                // Each call covers one day, from the start of day to the start of the next, e.g.
                // day 45000 queries from FromOADate(45000) up to FromOADate(45001).
                var activities = OutlookCalendarImporter.GetEvents(
                    ocTimeline.OutlookCalendars,
                    ocTimeline.UseCategories,
                    () => timelineEntityFactory.Create<Group>(ocTimeline),
                    () => timelineEntityFactory.Create<Activity>(ocTimeline),
                    DateTime.FromOADate(day),
                    DateTime.FromOADate(day + 1));
                foreach (var item in activities)
                {
                    yield return item;
                }
            }
        }
    }
}
