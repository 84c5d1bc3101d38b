using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator
{
    internal partial class Program
    {
        /// <summary>Reads the command line, builds the container with the settings it gives and runs the command.</summary>
        private static Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
        {
            var commandLineParserResult = CommandLineParser.Parse(args);
            var settings = commandLineParserResult.Settings.Aggregate(new DynamicSettings(), (all, setting) => all.Set(setting.Key, setting.Value));
            var settingsSource = new MigratorSettingsSourceSource(settings);
            var serviceLocator = new ApplicationConfigurator()
                .WithInstance(commandLineParserResult)
                .WithInstance<IStartupServiceRegistry>(new StartupServiceRegistry())
                .WithInstance(settingsSource, typeof(MigratorSettingsSourceSource), typeof(IDynamicSettingsSourceUpdater))
                .WithInstance(new GlobalAppSettings(settingsSource.Settings.Values.ToDictionary(x => x.Key, x => x.Value)))
                .Configure();

            serverModeMigrationStarted = commandLineParserResult.IsMigrate;
            return serviceLocator.GetInstance<ApplicationController>().RunAsync(cancellationToken);
        }

        /// <summary>A downloaded file carries its zone mark in the Zone.Identifier stream beside it.</summary>
        private static bool IsFileBlocked(string path)
        {
            return File.Exists(path + ":Zone.Identifier");
        }

        private static void UnblockFile(string path)
        {
            File.Delete(path + ":Zone.Identifier");
        }
    }
}
