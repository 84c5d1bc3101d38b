/*
 * Drives a wizard page that adds or edits a Google Calendar timeline. For a new timeline,
 * AuthorizeCommand requests Google credentials under a freshly generated user id and then fills
 * CalendarList. For an existing timeline, loading the view fetches the calendars for the
 * timeline's stored user id and pre-selects those it already shows. When the wizard moves on,
 * ApplyTimeline runs on the UI dispatcher, writes the title and selected calendar names onto a new
 * or existing timeline, and records it in the wizard state. The cancellation token source is
 * shared by AuthorizeAsync and OnCancel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.GoogleCalendar.Properties;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private readonly GoogleCalendarService _googleCalendarService;
		/// <summary>
		/// Generated once per page instance, used to request credentials and then stored as the new
		/// timeline's UserId, so the timeline later finds the same credentials.
		/// </summary>
		private readonly string _userId = Guid.NewGuid().ToString();
		private string _title;
		private bool _connectionStatusVisible;
		private Exception _error;
		private GoogleCalendarListItem[] _calendarList;
		private bool _calendarListVisible;
		private UserCredential _userCredential;
		private CancellationTokenSource _cancellationTokenSource;

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			_timelineFactory = timelineFactory;
			Title = Resources.TimelineTitle_GoogleCalendar;
			Header = Resources.TimelineTitle_GoogleCalendar;
			AuthorizeCommand = new DelegateCommand(AuthorizeAsync);
			HelpUri = WebTopics.HelpAddGoogleTimeline;
			_googleCalendarService = googleCalendarService;
		}

		public DelegateCommand AuthorizeCommand { get; private set; }

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
					return;

				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return _connectionStatusVisible; }
			set
			{
				if (_connectionStatusVisible == value)
					return;

				_connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
				OnPropertyChanged(nameof(ConnectionSuccessful));
			}
		}

		public Exception Error
		{
			get { return _error; }
			set
			{
				if (ReferenceEquals(_error, value))
					return;

				_error = value;
				OnPropertyChanged(nameof(Error));
				// The error is also pushed to the wizard host, so setting it shows it outside this
				// page too.
				Host.SetError(_error, null);
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get { return _calendarList; }
			set
			{
				if (_calendarList == value)
					return;

				_calendarList = value;
				OnPropertyChanged(nameof(CalendarList));
			}
		}

		public bool CalendarListVisible
		{
			get { return _calendarListVisible; }
			set
			{
				if (_calendarListVisible == value)
					return;

				_calendarListVisible = value;
				OnPropertyChanged(nameof(CalendarListVisible));
			}
		}

		/// <summary>
		/// Computed with no backing field, so the ConnectionStatusVisible setter and AuthorizeAsync
		/// raise its change notification by hand.
		/// </summary>
		public bool ConnectionSuccessful => (State.Timeline != null || _userCredential != null) && Error == null;

		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			var isNewTimeline = State.Timeline == null;
			if (isNewTimeline == false)
			{
				Title = string.IsNullOrWhiteSpace(State.Timeline.Name) ? Resources.TimelineTitle_GoogleCalendar : State.Timeline.Name;
				try
				{
					await LoadCalendarsAsync();
				}
				catch (Exception exception)
				{
					Error = exception;
				}
			}

			// Authorization is offered only for new timelines; an existing timeline keeps its
			// stored user id and credentials.
			AuthorizeCommand.IsEnabled = isNewTimeline;
		}

		/// <summary>
		/// Authorize the usage of Google Calendar.
		/// Shows the Authorization Prompt.
		/// </summary>
		private async void AuthorizeAsync()
		{
			try
			{
				IsBusy = true;
				ConnectionStatusVisible = true;
				// Kept in a field so OnCancel can abort a pending credential request; cleared in
				// finally so a later cancel no longer reaches it.
				_cancellationTokenSource = new CancellationTokenSource();
				await TokenAsync(_cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				_userCredential = null;
				Error = exception;
			}
			finally
			{
				ConnectionStatusVisible = false;
				IsBusy = false;
				_cancellationTokenSource = null;
			}

			// Calendars are loaded only once a credential exists.
			if (_userCredential == null)
				return;

			try
			{
				await LoadCalendarsAsync();
			}
			catch (Exception exception)
			{
				Error = exception;
			}

			OnPropertyChanged(nameof(ConnectionSuccessful));
			EnableControls(true);
		}

		private async Task LoadCalendarsAsync()
		{
			var timeline = (GoogleCalendarTimeline) State.Timeline;
			if (timeline == null)
			{
				CalendarList = await _googleCalendarService.GetCalendarList(_userId);
			}
			else
			{
				CalendarList = await _googleCalendarService.GetCalendarList(timeline.UserId);
				if (timeline.CalendarsToShow != null)
				{
					// Stored selections are matched to listed calendars by Name.
					CalendarList.Each(c =>
					{
						if (timeline.CalendarsToShow.Contains(c.Name))
							c.Selected = true;
					});
				}
			}

			CalendarListVisible = true;
		}

		private async Task<bool> TokenAsync(CancellationToken cancellationToken)
		{
			_userCredential = await _googleCalendarService.GetCredentialsAsync(_userId, cancellationToken);
			return _userCredential != null;
		}

		private bool ApplyTimeline()
		{
			// Controls stay disabled while applying; each early return re-enables them before
			// returning false.
			EnableControls(false);

			GoogleCalendarTimeline timeline;
			if (State.Timeline != null)
			{
				timeline = (GoogleCalendarTimeline) State.Timeline;
			}
			else
			{
				// A new timeline cannot be created without a credential, so the wizard stays on
				// this page.
				if (_userCredential == null)
				{
					EnableControls(true);
					return false;
				}

				timeline = (GoogleCalendarTimeline) _timelineFactory.Create(TimelineId.GoogleCalendar, TimelineId.GoogleCalendarSchema);
				timeline.UserId = _userId;
				timeline.AccountEmail = "";
				timeline.TimelineTypeName = TimelineId.GoogleCalendar;
			}

			timeline.Name = string.IsNullOrWhiteSpace(Title) ? Resources.TimelineTitle_GoogleCalendar : Title;
			timeline.GroupColor = GoogleCalendarTimeline.DefaultColorArgb;

			// Only Selected calendars are kept; for example, with three listed and the first and
			// third selected, CalendarsToShow gets those two names in list order.
			var calendars = CalendarList.Where(c => c.Selected).ToArray();
			if (calendars.Any() == false)
			{
				Error = new Exception(Resources.AddGoogleCalendarTimelinePage_NoCalendarSelected);
				EnableControls(true);
				return false;
			}

			timeline.CalendarsToShow = calendars.Select(c => c.Name).ToArray();

			// New timelines go to NewTimelines and edited ones to ChangedTimelines.
			if (State.Timeline == null)
				State.NewTimelines.Add(timeline);
			else
				State.ChangedTimelines.Add(timeline);

			return true;
		}

		/// <summary>
		/// Applies the selected calendars to the timeline and checks whether the wizard can proceed.
		/// </summary>
		public override async Task<bool> CanMoveToNextPage()
		{
			// The work is started off the calling thread, and ApplyTimelineOnDispatcher marshals
			// ApplyTimeline back to the UI thread because it reads and sets bound properties.
			return await Task.Factory.StartNew<bool>(ApplyTimelineOnDispatcher);
		}

		/// <summary>
		/// This page is the last one, so there is no following page.
		/// </summary>
		public override WizardModel<TimelineEditorWizardState> GetNextPage() => default;

		public override bool IsLastPage => true;

		/// <summary>
		/// Handles the cancelation of configuring the timeline.
		/// </summary>
		protected override void OnCancel()
		{
			// Acts only while an authorization request is pending: it cancels the request and
			// closes the wizard with a Cancel result.
			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Cancel();
				CloseWithResult(MessageButtons.Cancel);
			}
		}

		private bool ApplyTimelineOnDispatcher() =>
			Application.Current.Dispatcher.Invoke(() => ApplyTimeline());
	}
}
