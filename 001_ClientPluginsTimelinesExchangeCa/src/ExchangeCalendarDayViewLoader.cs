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
		private readonly Office365Credentials getCredentials;
		private readonly Office365CalendarService office365calendarService;
		private readonly IPasswordEncryptor passwordEncryptor;
		
		public ExchangeCalendarDayViewLoader(
			ITimelineEntityFactory timelineEntityFactory,
			Office365Credentials credentials,
			Office365CalendarService office365CalenderService,
			IPasswordEncryptor iPasswordEncryptor)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.getCredentials = credentials;
			this.office365calendarService = office365CalenderService;
			this.passwordEncryptor = iPasswordEncryptor;
		}

		public void BeginLoad(
			Dictionary<Timeline, object> timelinesWithTimestamps,
			DateTime fromLocalTime,
			DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					var result = new Dictionary<Timeline, DayViewLoadResult>();

					foreach (var timeline in timelinesWithTimestamps)
					{
						var events = ExchangeCalendarImporter.GetEvents(
							(ExchangeCalendarTimeline)timeline.Key,
							() => this.timelineEntityFactory.Create<Group>(timeline.Key),
							() => this.timelineEntityFactory.Create<Activity>(timeline.Key),
							fromLocalTime,
							toLocalTime,
							this.office365calendarService,
							this.passwordEncryptor.DecryptPassword);

						result[timeline.Key] = new DayViewLoadResult(events, new Folder[0], null);
					}

					onLoadComplete(result, null);
				}
				catch (Exception ex)
				{
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
