/*
 * Loads the day view for calendar timelines on a background task. For each timeline it fetches
 * events for the local-time window through ExchangeCalendarImporter and wraps them in a
 * DayViewLoadResult. The caller gets a single callback: the results with a null exception on
 * success, or the exception on failure. The constructor only stores the shared factory, service
 * and encryptor that every load uses.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		private readonly IPasswordEncryptor passwordEncryptor;
		
		public ExchangeCalendarDayViewLoader(
			ITimelineEntityFactory timelineEntityFactory,
			Office365Credentials credentials,
			Office365CalendarService office365CalendarService,
			IPasswordEncryptor passwordEncryptor)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			this.office365CalendarService = office365CalendarService;
			this.passwordEncryptor = passwordEncryptor;
		}

		public void BeginLoad(
			Dictionary<Timeline, object> timelinesWithTimestamps,
			DateTime fromLocalTime,
			DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// BeginLoad returns at once, and onLoadComplete runs on a thread-pool thread, not the
			// caller's thread, so UI callers must marshal back themselves.
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					var result = new Dictionary<Timeline, DayViewLoadResult>();

					// Timelines are fetched one after another, and the timestamp values in the
					// dictionary are not read.
					foreach (var timeline in timelinesWithTimestamps)
					{
						var events = ExchangeCalendarImporter.GetEvents(
							(ExchangeCalendarTimeline)timeline.Key,
							() => this.timelineEntityFactory.Create<Group>(timeline.Key),
							() => this.timelineEntityFactory.Create<Activity>(timeline.Key),
							fromLocalTime,
							toLocalTime,
							this.office365CalendarService,
							this.passwordEncryptor.DecryptPassword);

						// Each result holds only events, with an empty folder array and a null
						// third argument.
						result[timeline.Key] = new DayViewLoadResult(events, new Folder[0], null);
					}

					onLoadComplete(result, null);
				}
				catch (Exception ex)
				{
					// One failing timeline discards any results already gathered for the others;
					// every requested timeline is reported with a null result next to the
					// exception.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
