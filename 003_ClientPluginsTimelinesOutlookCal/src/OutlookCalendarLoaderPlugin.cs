/*
 * Registers the Outlook calendar timeline with the host when the plugin is constructed: timeline
 * type, timeline and entity factories, day view loader, add-source wizard, source type and default
 * activity fetcher, all under the same type name. The display name is passed as a lambda, so it is
 * translated each time the host asks rather than once at startup.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Common;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        /// <summary>
        /// Kept in a field because the name lambdas handed to the registries run after the
        /// constructor returns.
        /// </summary>
        private readonly ITranslator translator;

        private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// The source type and the timeline type share one string; registrations below use
        /// TimelineTypeName for both.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            this.translator = translator;

            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            // UseQueue is set on the timeline type before it is registered.
            var timelineType = new TimelineType(
                    pluginContext.PluginVersion,
                    TimelineTypeName,
                    () => this.translator.Translate(NameTranslationKey))
                { UseQueue = true };
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // New timelines are named after their owner's display name by default.
            timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () =>
            new OutlookCalendarTimeline(timelineType, TimelineTypeName, ResourceStrings.LookupString(20175), timeline => timeline.Owner.DisplayName.ToString()));

            // Entities of this timeline are deserialized as SingleGroupActivity created without a
            // group.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity(null));

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);
            // Wizard model for adding source timeline in ManicTime.
            sourceTypeRegistry.RegisterCustomSourceTimelineAddingWizardViewModel(TimelineTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);
            // The source type takes the same translated name as the timeline type, plus help and
            // merge-rule settings whose property names are looked up or translated.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(TimelineTypeName, () => this.translator.Translate(NameTranslationKey), 4)
                {
                    HelpWebTopic = WebTopics.HelpAddOutlookTimeline,
                    HelpNotificationPropertyName = ResourceStrings.LookupString(19770),
                    NoMergeRulePropertyName = () => translator.Translate(ResourceStrings.LookupString(20146))
                });

            // Supplies OutlookCalendarActivityFetcher as the default activity fetcher for this
            // type.
            sourceTypeRegistry.RegisterDefaultActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
