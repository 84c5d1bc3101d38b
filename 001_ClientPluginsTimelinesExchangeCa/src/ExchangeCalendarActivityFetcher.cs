/*
 * Adapts an Exchange or Office 365 calendar timeline to the activity fetcher interface. It
 * converts the integer start and end dates, asks ExchangeCalendarImporter for that window's
 * events, and yields them one at a time. The entity factory supplies the group and activity
 * objects, and the password encryptor's DecryptPassword is passed along for the importer to use on
 * stored credentials.
 */
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Exchange365WebService;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		private readonly IPasswordEncryptor passwordEncryptor;

		public ExchangeCalendarActivityFetcher(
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

		/// <summary>
		/// Because this is an iterator, nothing is converted or fetched until the caller starts
		/// enumerating. The query and matchAdditionalData arguments do not filter the result. A
		/// timeline that is not an ExchangeCalendarTimeline fails the cast with
		/// InvalidCastException at that point.
		/// </summary>
		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
			bool matchAdditionalData)
		{
			var fromDate = startDate.ToDateTime();
			var toDate = endDate.ToDateTime();

			var events = ExchangeCalendarImporter.GetEvents(
				(ExchangeCalendarTimeline)timeline,
				() => timelineEntityFactory.Create<Group>(timeline),
				() => timelineEntityFactory.Create<Activity>(timeline),
				fromDate,
				toDate,
				office365CalendarService,
				passwordEncryptor.DecryptPassword);

			// GetEvents has already built the whole array, so this loop only streams an in-memory
			// result.
			foreach (var e in events)
			{
				yield return e;
			}
		}
	}
}
