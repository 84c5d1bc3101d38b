/*
 * Wires the Exchange calendar feature into the host application when the plugin is constructed. It
 * registers the Office 365 types with the service registry. It then registers a timeline type
 * along with factories for its timelines and entities, plus a day view loader, a wizard view
 * model, a source type and a default activity fetcher. The timeline registrations use the timeline
 * type name and the source registrations use the source type name; both constants share one value,
 * which keeps the two sides paired.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        private readonly ITranslator translator;

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            // These registrations come before the objectBuilder calls below, so those builds can
            // resolve these types if they depend on them.
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();

            this.translator = translator;

            var exchangeCalendarDayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();

            // The display name is passed as a lambda, so translation runs each time the name is
            // asked for rather than once here.
            var timelineType = new TimelineType(pluginContext.Name, ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => translator.Translate(Strings.ManicTime_Plugin_ExchangeCalendar_Name))
            {
                CanBeShownInSingleTimelineReport = true
            };
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // The factory closes over the single timelineType instance and gives each new timeline
            // a default display name read from its "ExchangeCalendarName" property; the generic
            // type name is left null.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    null, x => x.GetPropertyValueOrDefault<string>("ExchangeCalendarName")));
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                exchangeCalendarDayViewLoader);

            // Passing the GetInstance method group means the wizard view model is resolved from
            // the locator on each request, not once at load.
            sourceTypeRegistry.RegisterCustomSourceTimelineAddingWizardViewModel(ExchangeCalendarLoaderPluginConstants.SourceTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
            // The source type reuses the timeline's translated name and is declared as an Activity
            // kind, matching the SingleGroupActivity entities registered above.
            sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                () => translator.Translate(Strings.ManicTime_Plugin_ExchangeCalendar_Name), TimelineKinds.Activity)
                .WithHelpTopic(Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline)
                .WithNewTimelinePromptLabel(Strings.ManicTime_AddCalendarTimeline_IntroductionLabel)
                .WithNewTimelineDialogTitle(() => translator.Translate(Strings.ManicTime_AddCalendarTimeline_Title)));
            sourceTypeRegistry.RegisterDefaultActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }
        
    }
}
