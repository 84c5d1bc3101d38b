/*
 * Chooses which startup services to register from the parsed command line, starts them through the
 * controller and turns the outcome into a process exit code of 0 or 1. Registration has to happen
 * before StartAsync, because the controller starts what the registry holds. Once registration
 * succeeds, the finally block always calls StopAsync, whether start succeeded, failed or threw.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Win.SchemaMigration;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;

namespace ManicTime.Client.Win.Migrator
{
    public class ApplicationController
    {
        private readonly StartupServiceController startupServiceController;
        private readonly CommandLineParserResult commandLineParserResult;
        private readonly IStartupServiceRegistry startupServiceRegistry;

        public ApplicationController(StartupServiceController startupServiceController,
                                     CommandLineParserResult commandLineParserResult,
                                     IStartupServiceRegistry startupServiceRegistry)
        {
            this.startupServiceController = startupServiceController;
            this.commandLineParserResult = commandLineParserResult;
            this.startupServiceRegistry = startupServiceRegistry;
        }

        /// <summary>
        /// Returns 0 only when the services start with StartupServiceStartResult.Success. It
        /// returns 1 for an unrecognised option or any other start result. An exception from
        /// StartAsync still propagates after the stop.
        /// </summary>
        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            if (commandLineParserResult.IsSchemaUpgradeOnly)
            {
                startupServiceRegistry.Add<SchemaMigrationService>();
            }
            else if (commandLineParserResult.IsMigrate)
            {
                startupServiceRegistry.AddMigrateCommandStartupServices();
            }
            else
            {
                // Nothing was registered or started on this path, so it returns before the try
                // block and skips StopAsync.
                Log.Error(string.Format("Unknown command line option: {0}", commandLineParserResult));
                return 1;
            }

            try
            {
                StartupServiceStartResult result =
                    await startupServiceController.StartAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                return result == StartupServiceStartResult.Success ? 0 : 1;
            }
            finally
            {
                // Stop errors are only logged. This way they cannot replace the exit code already
                // chosen, or an exception already thrown by StartAsync.
                try
                {
                    await startupServiceController.StopAsync(StartupServiceStopKind.UserExit, cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }
    }
}
