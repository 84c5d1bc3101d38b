/*
 * Registers the Google Calendar timeline with the host when the plugin is constructed. The
 * constructor builds a singleton timeline type and creates one GoogleCalendarService rooted in the
 * plugin's data directory. It registers that service so other components can receive it. It then
 * registers timeline and entity factories, the importer, a day view loader, the add-timeline
 * wizard, the source type and a default activity fetcher, all keyed by the same source type name.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// Both constants hold the same value, and the constructor keys every registration with
        /// SourceTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";
        
        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // The display name is passed as a lambda, so it is translated each time it is
            // requested rather than once here.
            var timelineType = new TimelineType(
                 pluginContext.PluginVersion,
                 SourceTypeName,
                 () => translator.Translate(NameTranslationKey),
                 isSingleton: true);

            // This single instance is shared through the service registry.
            var googleCalendarService = new GoogleCalendarService(pluginContext.DataDirectory);

            serviceRegistry.RegisterInstance(googleCalendarService);

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // Each call of the factory creates a new GoogleCalendarTimeline whose display text is
            // its Title.
            timelineTypeRegistry.RegisterTimelineFactory(
                SourceTypeName,
                () => new GoogleCalendarTimeline(timelineType, SourceTypeName, null, timeline => timeline.Title));

            timelineTypeRegistry.RegisterTimelineEntityFactory(
                SourceTypeName,
                () => new SingleGroupActivity(null));

            // Registered by type, so the container creates the importer when it is first resolved.
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // Built once here, and this one loader serves every day view of this source type.
            var googleCalendarDayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterDayViewLoader(
                                            SourceTypeName,
                                            googleCalendarDayViewLoader);

            // The method group defers resolution, so the view model is obtained from the service
            // locator each time the wizard needs it.
            sourceTypeRegistry.RegisterCustomSourceTimelineAddingWizardViewModel(
                SourceTypeName,
                serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);

            sourceTypeRegistry.RegisterSourceType(
                    new SourceType(
                        SourceTypeName,
                        () => translator.Translate(NameTranslationKey),
                        priority: 2
                        )
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                    .WithNewTimelinePromptLabel(".Google.Plugin.HelpTopic")
                    .WithNewTimelineDialogTitle(() => translator.Translate(NameTranslationKey)));

            // The fetcher is built once and registered as the default fetcher for this source
            // type.
            sourceTypeRegistry.RegisterDefaultActivityFetcher(
                SourceTypeName, 
                objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }
    }
}
