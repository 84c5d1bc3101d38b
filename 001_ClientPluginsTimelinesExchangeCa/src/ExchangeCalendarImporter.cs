/*
 * Turns calendar events into timeline activities for a date window. GetEvents chooses a source
 * from the timeline's credentials: stored user name and encrypted password go to
 * ExcangeCalendarService, and otherwise an email address goes to Office365CalendarService. The two
 * GetActivities overloads map each item type in the same way: skip all-day events that start on
 * another day, build the text fields, clamp times to the window, and attach one shared blank
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Exchange365WebService;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class ExchangeCalendarImporter
	{
		public static Activity[] GetEvents(
			ExchangeCalendarTimeline timeline,
			Func<Group> getNewGroup,
			Func<Activity> getNewActivity,
			DateTime from,
			DateTime to,
			Office365CalendarService office365CalendarService,
			Func<string, string> decryptPassword)
		{
			object encryptedPassword;
			object userName;
			// Both property entries must exist and be strings, or the cast throws; if only one is
			// present, the email branch is tried instead.
			if (timeline.Properties.TryGetValue("EncryptedPassword", out encryptedPassword) &&
				timeline.Properties.TryGetValue("UserName", out userName))
			{
				var calendarItems = ExcangeCalendarService.GetCalendarItems((string)userName, decryptPassword((string)encryptedPassword), from, to);
				return GetActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to);
			}
			else if (timeline.Email != null)
			{
				// Result blocks this thread until the asynchronous call finishes, and any failure
				// comes back wrapped in an AggregateException.
				var calendarItems = office365CalendarService.GetCalendarItems(from, to, timeline).Result;
				return GetActivities(getNewActivity, getNewGroup, calendarItems, from, to);
			}
			else
				throw new InvalidOperationException("none login credentails are present");
		}

		private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to)
		{
			var activities = new List<Activity>();

			// One group is created for each call, even when there are no items, and every activity
			// returned shares it.
			var group = getNewGroup();
			group.Name = "";
			group.DisplayName = "";

			for (int i = 0; i < calendarItems.Length; i++)
			{
				var eventItem = calendarItems[i];

				// All-day events are shown only on the day they start.
				if (eventItem.IsAllDay && from.Date != eventItem.Start.Date)
					continue;

				var activity = getNewActivity();
				activity.Name = eventItem.Subject;

				// For example, subject "Standup", location "Room 1" and attendees A and B give
				// "Standup (Room 1) (A, B)". Without a location or attendees, only the subject
				// remains.
				string description = eventItem.Subject +
									 (!string.IsNullOrEmpty(eventItem.Location) ? " (" + eventItem.Location + ")" : "");
				if (eventItem.Attendees != null && eventItem.Attendees.Count() > 0)
					description += $" ({string.Join(", ", eventItem.Attendees)})";

				activity.Description = description;
				activity.DisplayName = eventItem.Subject;

				if (eventItem.IsAllDay)
				{
					// An all-day event fills the whole requested window and is marked as having no
					// specific time.
					activity.StartTime = from;
					activity.EndTime = to;
					activity.IsTimeSpecified = false;
				}
				else
				{
					// Timed events are clipped to the window. With a window from 00:00 to 24:00,
					// an event from 23:00 to 01:00 the next day becomes 23:00 to 24:00.
					activity.StartTime = from > eventItem.Start.ToLocalTime() ? from : eventItem.Start.ToLocalTime();
					activity.EndTime = to < eventItem.End.ToLocalTime() ? to : eventItem.End.ToLocalTime();
				}

				activity.Group = group;
				activities.Add(activity);
			}

			return activities.ToArray();
		}

		/// <summary>
		/// Same mapping for legacy CalendarItemType items. Here the all-day start is converted to
		/// local time before the date comparison, and only required attendees appear in the
		/// description.
		/// </summary>
		private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to)
		{
			var activities = new List<Activity>();
			Group group = getNewGroup();
			group.Name = "";
			group.DisplayName = "";

			for (int i = 0; i < calendarItems.Length; i++)
			{
				CalendarItemType eventItem = calendarItems[i];

				// All-day events are shown only on the day they start.
				if (eventItem.IsAllDayEvent && from.Date != eventItem.Start.ToLocalTime().Date)
					continue;

				var activity = getNewActivity();
				activity.Name = eventItem.Subject;

				string description = eventItem.Subject +
									 (!string.IsNullOrEmpty(eventItem.Location) ? " (" + eventItem.Location + ")" : "");
				if (eventItem.RequiredAttendees != null && eventItem.RequiredAttendees.Length > 0)
					description += $" ({string.Join(", ", eventItem.RequiredAttendees)})";

				activity.Description = description;
				activity.DisplayName = eventItem.Subject;

				if (eventItem.IsAllDayEvent)
				{
					activity.StartTime = from;
					activity.EndTime = to;
					activity.IsTimeSpecified = false;
				}
				else
				{
					// Clipping here works as in the overload above and uses the same local-time
					// conversion.
					activity.StartTime = from > eventItem.Start.ToLocalTime() ? from : eventItem.Start.ToLocalTime();
					activity.EndTime = to < eventItem.End.ToLocalTime() ? to : eventItem.End.ToLocalTime();
				}

				activity.Group = group;
				activities.Add(activity);
			}

			return activities.ToArray();
		}
	}
}
