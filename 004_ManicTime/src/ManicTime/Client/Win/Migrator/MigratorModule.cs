/*
 * Registers the migrator's services with an Autofac container builder. Storage classes such as the
 * settings, timesheet, tag source and statistics databases are registered as themselves, and
 * infrastructure types are bound to their interfaces. A few entries use factory lambdas so they
 * can draw values from other resolved components. The final registration source lets any concrete
 * class without an entry of its own still be resolved, so the explicit list chiefly fixes
 * interface mappings and hand-built construction.
 */
using Autofac;
using Autofac.Features.ResolveAnything;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timesheets;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>();
            // The lambda runs on each resolution, so callers receive whatever Snapshot the
            // resolved GlobalAppSettings holds at that moment.
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().Snapshot);
            // Built by hand from the provider and sequence, and exposed both as
            // SqlDocumentDatabase and as its DocumentDatabase base type, so either can be
            // requested.
            builder.Register(c => new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>())).AsSelf().As<DocumentDatabase>();
            builder.RegisterType<SettingsDatabase>();
            builder.RegisterType<TimesheetDatabase>();
            builder.RegisterType<TagSourceInstanceDatabase>();
            builder.RegisterType<QuickBooksSettingsDatabase>();
            builder.RegisterType<TargetCoreDatabase>();
            builder.RegisterType<LastActiveTagDatabase>();
            builder.RegisterType<StringProtector>().As<IStringProtector>();
            builder.RegisterType<TagCombinationListDatabase>();
            builder.RegisterType<ProgressReport>();
            builder.RegisterType<RecentSearchesDatabase>();
            builder.RegisterType<StatisticsDatabase>();
            builder.RegisterType<AutofacServiceLocator>().As<IServiceLocator>();
            builder.Register(c =>
            {
                // The context handed to a registration lambda is only valid during that resolve,
                // so a resolved IComponentContext is captured instead; the type factory below runs
                // later, when startup services are resolved by type.
                var context = c.Resolve<IComponentContext>();
                return new StartupServiceController(context.Resolve<IStartupServiceRegistry>(), type => (IStartupService)context.Resolve(type));
            });
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>();
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>();
            builder.RegisterType<TimelineService>().As<ITimelineService>();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>();
            // This source only serves types with no registration, so every explicit entry above
            // takes precedence over it.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
        }
    }
}
