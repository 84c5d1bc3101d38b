// Stand-in for the host's source types and the registry of what a calendar plug-in adds for them:
// day-view loaders, activity fetchers, source types and add-timeline wizards.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public enum TimelineKinds
    {
        Activity
    }

    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, TimelineKinds kind)
        {
            Name = name;
            GetDisplayName = getDisplayName;
            Kind = kind;
        }

        public SourceType(string name, Func<string> getDisplayName, int priority = 0)
            : this(name, getDisplayName, TimelineKinds.Activity)
        {
            Priority = priority;
        }

        public string Name { get; }

        public Func<string> GetDisplayName { get; }

        public TimelineKinds Kind { get; }

        public int Priority { get; }

        public string HelpWebTopic { get; set; }

        public string NewTimelinePromptLabel { get; set; }

        public Func<string> NewTimelineDialogTitle { get; set; }

        public string HelpNotificationPropertyName { get; set; }

        public Func<string> NoMergeRulePropertyName { get; set; }

        public SourceType WithHelpTopic(string helpWebTopic)
        {
            HelpWebTopic = helpWebTopic;
            return this;
        }

        public SourceType WithNewTimelinePromptLabel(string label)
        {
            NewTimelinePromptLabel = label;
            return this;
        }

        public SourceType WithNewTimelineDialogTitle(Func<string> getTitle)
        {
            NewTimelineDialogTitle = getTitle;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);

        void RegisterDefaultActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);

        void RegisterCustomSourceTimelineAddingWizardViewModel(string sourceTypeName, Func<object> createViewModel);
    }

    /// <summary>Keeps what the plug-ins register, by source type name.</summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, SourceType> SourceTypes { get; } = new Dictionary<string, SourceType>();

        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();

        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();

        public Dictionary<string, Func<object>> WizardViewModels { get; } = new Dictionary<string, Func<object>>();

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterDefaultActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterCustomSourceTimelineAddingWizardViewModel(string sourceTypeName, Func<object> createViewModel)
        {
            WizardViewModels[sourceTypeName] = createViewModel;
        }
    }
}

namespace Finkit.ManicTime.Common
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";

        public const string HelpAddGoogleTimeline = "help/add-google-timeline";

        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }

    public static class ServerDefaults
    {
        public const string TimelineUpdateInterval = "10";
    }

    public static class Clock
    {
        public static DateTimeOffset Now => DateTimeOffset.Now;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class StringHashExtensions
    {
        /// <summary>A stable id of a text: the hex digits of its MD5 hash.</summary>
        public static string GetHashId(this string text)
        {
            return Finkit.ManicTime.Shared.Helpers.MigratorHelpers.GetComputerUsageHash(text);
        }
    }

    /// <summary>Stand-in for the host's log: writes to the standard error stream.</summary>
    public static class Log
    {
        public static void Info(Exception exception)
        {
            Console.Error.WriteLine("INFO " + exception.Message);
        }
    }
}
