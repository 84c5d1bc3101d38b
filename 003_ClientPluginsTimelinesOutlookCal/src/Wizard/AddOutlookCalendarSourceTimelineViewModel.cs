/*
 * Wizard page that lets the user pick Outlook calendar folders for a calendar timeline, either
 * creating a new timeline or editing the one already held in the wizard state. On view load it
 * lists the folders and pre-checks either the only folder or those already on the existing
 * timeline, then copies that timeline's title, interval and category setting into its bound
 * properties. When the wizard asks to move on, the check runs on the UI dispatcher and resets a
 * non-integer interval to the default. It then builds or updates the timeline, fetches one day of
 * events and records the timeline as new or changed in the shared state. Any failure stores the
 * exception and shows the connection status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// Kept as text in minutes because it is bound to an input; NextPage replaces a value that
        /// is not an integer before IsPageValid parses it.
        /// </summary>
        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval != value)
                {
                    updateInterval = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value)
                {
                    return;
                }
                outlookCalendars = value;
                OnPropertyChanged();
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }
                connectionStatusVisible = value;
                OnPropertyChanged();
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                {
                    return;
                }
                error = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null list yields a null comparison, which counts as false, so this is true only when
        /// more than one folder is listed.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars?.Count() > 1;

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value)
                {
                    return;
                }
                useCategories = value;
                OnPropertyChanged();
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;

            // A new timeline starts with the timeline type name as its title and with categories
            // turned on.
            StatusAndImportInformation = OutlookCalendarViewModel.OutlookCalendarTimelineType;
            Title = OutlookCalendarViewModel.OutlookCalendarTimelineType;
            UpdateInterval = ServerDefaults.TimelineUpdateInterval;
            StatusHelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // The folder list is rebuilt on every load, with all entries unchecked.
            OutlookCalendars =
                OutlookCalendarImporter.GetAllCalendarFolders()
                    .Select(
                        x =>
                            new OutlookCalendarModelItem
                            {
                                OutlookCalendarFolder = x,
                                IsChecked = false,
                            })
                    .ToList();

            // A lone folder is pre-checked so the page is valid without user action.
            if (OutlookCalendars.Count() == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            // Editing an existing timeline: this code treats it as an OutlookCalendarTimeline and
            // checks each folder whose Id it already holds.
            if (State.Timeline != null)
            {
                OutlookCalendars.Where(CheckIfAlreadyAdded)
                    .Each(x => x.IsChecked = true);

                Title = string.IsNullOrEmpty(State.Timeline.Title)
                    ? OutlookCalendarViewModel.OutlookCalendarTimelineType
                    : State.Timeline.Title;

                // TotalMinutes is a double, so 10 minutes gives "10"; a fractional value such as
                // 1.5 gives "1.5", which NextPage later rejects and resets to the default.
                UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.Timeline).UseCategories;
            }

            // Raised again after the items were checked so bindings over the list re-read it.
            OnPropertyChanged(nameof(OutlookCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // NextPage touches bound properties, so it runs through the UI dispatcher, while
            // Task.Run gives the caller an awaitable task.
            return Task.Run(() => Application.Current.Dispatcher.Invoke<bool>(NextPage));
        }

        /// <summary>
        /// Keeps the colour a calendar already had on the edited timeline; new calendars and new
        /// timelines get 0. SingleOrDefault throws on duplicate Ids, which IsPageValid catches.
        /// </summary>
        private int GetCalendarColor(string outlookCalendarId)
        {
            if (State.Timeline != null)
            {
                var calendar = ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars
                    .SingleOrDefault(x => x.OutlookCalendarId == outlookCalendarId);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }
            return 0;
        }

        private bool IsPageValid()
        {
            try
            {
                var selectedCalendars = OutlookCalendars.Where(x => x.IsChecked).Select(x => new OutlookCalendar
                {
                    Name = x.OutlookCalendarFolder.Name,
                    OutlookCalendarId = x.OutlookCalendarFolder.Id,
                    Color = GetCalendarColor(x.OutlookCalendarFolder.Id),
                }).ToList();

                // No selection fails without setting Error, but NextPage still shows the
                // connection status.
                if (selectedCalendars.Count == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (State.Timeline != null)
                {
                    timeline = (OutlookCalendarTimeline)State.Timeline;
                }
                else
                {
                    // The plugin's type name is passed as both factory arguments and also becomes
                    // the timeline's Name.
                    timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.TimelineTypeName);
                    timeline.Name = OutlookCalendarLoaderPlugin.TimelineTypeName;
                }

                timeline.Title = string.IsNullOrEmpty(Title) ? OutlookCalendarViewModel.OutlookCalendarTimelineType : Title;
                // Empty text gives 10 minutes; NextPage has already replaced non-integer text, and
                // a parse failure would land in the catch anyway.
                timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrEmpty(UpdateInterval) ? 10 : int.Parse(UpdateInterval));
                timeline.OutlookCalendars = selectedCalendars;
                timeline.UseCategories = UseCategories;
                // Clears any message left from an earlier failed run.
                timeline.ErrorMessage = "";

                // Reads events from now until one day ahead; the result is not kept, so the call
                // matters only for whether it throws, which makes the page invalid.
                OutlookCalendarImporter.GetEvents(
                    selectedCalendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now.DateTime,
                    Clock.Now.AddDays(1).DateTime);

                // The same object goes to NewTimelines when created here, or to ChangedTimelines
                // when editing.
                if (State.Timeline == null)
                {
                    State.NewTimelines.Add(timeline);
                }
                else
                {
                    State.ChangedTimelines.Add(timeline);
                }
            }
            catch (Exception ex)
            {
                // The exception is exposed through Error for display, and the caller then shows
                // the connection status.
                Error = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This is the only page, so there is no next page and IsLastPage is always true.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;

        /// <summary>
        /// Matches by folder Id and is only called when State.Timeline is set.
        /// </summary>
        private bool CheckIfAlreadyAdded(OutlookCalendarModelItem calendar)
        {
            return ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars
                .Any(x => x.OutlookCalendarId == calendar.OutlookCalendarFolder.Id);
        }

        private bool NextPage()
        {
            int interval;
            // TryParse also rejects empty text; the check on empty text is there for clarity.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out interval))
            {
                UpdateInterval = ServerDefaults.TimelineUpdateInterval;
            }

            if (IsPageValid())
            {
                return true;
            }

            // Shown on any failure, including an empty selection.
            ConnectionStatusVisible = true;
            return false;
        }

        #region Fields

        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;

        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        #endregion
    }
}
