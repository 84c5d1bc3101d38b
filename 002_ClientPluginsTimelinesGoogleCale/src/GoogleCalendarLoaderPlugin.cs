using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.ObjectBuilding;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string name = "ManicTime.Plugin.GoogleCalendar.Name";
        
        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            var googleCalendarDayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            var timelineType = new TimelineType(
                 pluginContext.GetAssemblyVersion(),
                 SourceTypeName,
                 () => translator.Translate(name),
                 isSingleton: true);

            var googleCalendarService = new GoogleCalendarService(pluginContext.DataDirectory);

            serviceRegistry.RegisterInstance(googleCalendarService);

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            timelineTypeRegistry.RegisterTimelineFactory(
                SourceTypeName,
                () => new GoogleCalendarTimeline(timelineType, SourceTypeName, timeline => timeline.Title));

            timelineTypeRegistry.RegisterTimelineEntityFactory(
                SourceTypeName,
                () => new SingleGroupActivity(null));

            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            sourceTypeRegistry.RegisterSourceType(
                                            SourceTypeName,
                                            googleCalendarDayViewLoader);

            sourceTypeRegistry.RegisterLoaderWizardModel(
                SourceTypeName,
                serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);

            sourceTypeRegistry.RegisterSourceTypeDescriptor(
                new SimpleSourceTypeDescriptor(
                    new SourceType(
                        SourceTypeName,
                        () => translator.Translate(name),
                        priority: 2
                        ),
                    loaderHelpTopicUrl: WebTopics.HelpAddGoogleTimeline,
                    loaderHelpTitle: ".Google.Plugin.HelpTopic",
                    newTimelineTitle: () => translator.Translate(name)));

            sourceTypeRegistry.RegisterDataDeletionHandler(
                SourceTypeName, 
                objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }
    }
}
