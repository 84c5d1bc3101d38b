using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Represents view model for add Exchange Calendar timeline wizard.
    /// </summary>
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPasswordEncryptor passwordEncryptor;

        private DelegateCommand testConnectionCommand;
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        private bool isAuthSuccess;
        private Exception error;

        public DelegateCommand TestConnectionCommand
        {
            get { return testConnectionCommand; }
            set { testConnectionCommand = value; }
        }

        /// <summary>
        /// Gets or sets update interval.
        /// </summary>
        public string UpdateInterval
        {
            get { return updateInterval; }
            set
            {
                if (updateInterval == value) return;
                updateInterval = value;
                NotifyOfPropertyChanged(() => UpdateInterval);
            }
        }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title
        {
            get { return title; }

            set
            {
                if (title == value) return;
                title = value;
                NotifyOfPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connection status is visible.
        /// </summary>
        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                NotifyOfPropertyChanged(() => ConnectionStatusVisible);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the authentication is successfull.
        /// </summary>
        public bool IsAuthSuccess
        {
            get { return isAuthSuccess; }
            set
            {
                if (isAuthSuccess == value) return;
                isAuthSuccess = value;
                NotifyOfPropertyChanged(() => IsAuthSuccess);
            }
        }

        /// <summary>
        /// Gets or sets the error occured.
        /// </summary>
        public Exception Error
        {
            get { return error; }
            set
            {
                if (ReferenceEquals(error, value)) return;
                error = value;
                NotifyOfPropertyChanged(() => Error);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddExchangeCalendarSourceTimelineViewModel" /> class.
        /// </summary>
        /// <param name="timelineFactory">The timeline factory.</param>
        /// <param name="timelineEntityFactory">The timeline entity factory.</param>
        /// <param name="credentials">Office365Credentials</param>
        /// <param name="authentication">Office365Authentication</param>
        /// <param name="office365CalendarService">Office365CalendarService</param>
        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalendarService, IPasswordEncryptor passwordEncryptor)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.authentication = authentication;
            this.office365CalendarService = office365CalendarService;
            this.passwordEncryptor = passwordEncryptor;

            UpdateInterval = ServerDefaults.TimelineUpdateInterval;
            HelpUri = WebTopics.HelpAddExchangeTimeline;
            Header = Resources.ResourceManager.GetString("ExchangeCalendarTimelineTitle");
            Title = Resources.ResourceManager.GetString("ExchangeCalendarTimelineTitle");
            IsAuthSuccess = false;

            TestConnectionCommand = new DelegateCommand(TestConnection) { IsEnabled = true };

            //It is needed only if we already have some password
            if (credentials.AccessToken != null)
            {
                TestConnection();
            }
        }

        /// <summary>
        /// Loads the values of the edited timeline.
        /// </summary>
        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.Timeline == null)
                return;

            Title = string.IsNullOrEmpty(State.Timeline.Name)
                ? Resources.ResourceManager.GetString("ExchangeCalendarTimelineTitle")
                : State.Timeline.Name;

            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.Timeline;
            UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();

            if (exchangeCalendarTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
        }

        /// <summary>
        /// Tests connection.
        /// </summary>
        private async void TestConnection()
        {
            Error = null;
            ConnectionStatusVisible = false;
            try
            {
                await authentication.AuthenticateAsync().ConfigureAwait(false);
                await office365CalendarService.GetCalendarItems
                (
                    Clock.Now.DateTime,
                    Clock.Now.DateTime,
                    null
                );
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ExceptionLogger.LogException(ex);
                IsAuthSuccess = false;
                ConnectionStatusVisible = true;
            }
        }

        /// <summary>
        /// Determines whether this instance [can move to next page] the specified message.
        /// </summary>
        /// <returns>True if can move to next page.</returns>
        public override Task<bool> CanMoveToNextPage()
        {
            return Task.Run<bool>(() => Application.Current.Dispatcher.Invoke(() =>
            {
                int interval;
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out interval))
                {
                    UpdateInterval = ServerDefaults.TimelineUpdateInterval;
                }
                if (IsAuthSuccess)
                {
                    return true;
                }
                ConnectionStatusVisible = true;
                return false;
            }));
        }

        /// <summary>
        /// Gets the next page.
        /// </summary>
        /// <returns>The next page.</returns>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is last message.
        /// </summary>
        public override bool IsLastPage
        {
            get { return true; }
        }
    }
}
