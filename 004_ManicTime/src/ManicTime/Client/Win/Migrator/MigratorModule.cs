using Autofac;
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
            var cb = builder.RegisterType<ApplicationController>();
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().Snapshot);
            builder.Register(c => new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()));
            builder.RegisterType<SettingsDatabase>();
            builder.RegisterType<TimesheetDatabase>();
            builder.RegisterType<TagSourceInstanceDatabase>();
            builder.RegisterType<QuickBooksSettingsDatabase>();
            builder.RegisterType<TargetCoreDatabase>();
            builder.RegisterType<LastActiveTagDatabase>();
            builder.RegisterType<StringProtector>().As<TargetServer>();
            builder.RegisterType<TagCombinationListDatabase>();
            builder.RegisterType<ProgressReport>();
            builder.RegisterType<RecentSearchesDatabase>();
            builder.RegisterType<StatisticsDatabase>();
        }
    }
}
