/*
 * Converts calendar groups fetched from GoogleCalendarService into plugin Activity objects for one
 * time window. Each CalendarGroup becomes one Group. Each event that is kept becomes an Activity
 * bound to that group and clipped to the window. Activities from all groups are flattened into a
 * single array.
 */
using System;
using Finkit.ManicTime.Plugins.Activities;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            this.googleCalendarService = googleCalendarService;
        }

        public Activity[] GetEvents(
            string timelineKey, 
            Func<Group> createGroup, 
            Func<Activity> createActivity, 
            string[] calendarIds, 
            DateTime from,
            DateTime to)
        {
            // Result blocks the calling thread until the fetch finishes, and a failure surfaces as
            // an AggregateException.
            return googleCalendarService
                .GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(group =>
                {
                    var activityGroup = createGroup();
                    activityGroup.DisplayName = group.Title;
                    // The title also serves as the display key, so two calendars with the same
                    // title share a key.
                    activityGroup.DisplayKey = activityGroup.DisplayName;
                    activityGroup.Color = group.Color;
                    activityGroup.SetExternalId(group.Id);
                    // Timed events are all kept. An all-day event is kept only if it covers the
                    // whole window. For example, a window from 09:00 to 17:00 on one day is
                    // covered by an all-day event parsed as midnight of that day through midnight
                    // of the next.
                    return group.CalendarEvents
                        .Where(e => !e.IsAllDay ||
                                    (e.StartTime <= from &&
                                    e.EndTime >= to))
                        .Select(@event =>
                        {
                            var activity = createActivity();
                            activity.SetExternalId(@event.Id);
                            activity.SetTitle(@event.Summary);
                            activity.Group = activityGroup;
                            activity.SetDescription(@event.Description);
                            if (@event.IsAllDay)
                            {
                                // An all-day event fills exactly the window and is marked
                                // inactive.
                                activity.SetStart(from);
                                activity.SetEnd(to);
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Clamps the event to the window. For example, an event from 08:00
                                // to 10:00 in a window starting at 09:00 becomes 09:00–10:00.
                                activity.SetStart(@event.StartTime < from ? from : @event.StartTime);
                                activity.SetEnd(@event.EndTime >= to ? to : @event.EndTime);
                            }
                            return activity;
                        });
                })
                    .ToArray();
        }
    }
}
