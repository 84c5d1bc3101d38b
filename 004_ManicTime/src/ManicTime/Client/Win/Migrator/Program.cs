/*
 * Entry point of the migrator console process. Main hooks assembly resolution and Ctrl+C handling,
 * blocks on RunAsync for the exit code, and writes that code to the log only when the server-mode
 * flag is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator
{
    internal partial class Program
    {
        /// <summary>
        /// Started during type initialization, so the times it supplies to the logger count from
        /// program start.
        /// </summary>
        private static readonly Stopwatch timeSinceProgramStart = Stopwatch.StartNew();
        private static bool serverModeMigrationStarted = false;
        private static int Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            CancellationTokenSource cts = new CancellationTokenSource();

            Console.CancelKeyPress += (s, e) =>
            {
                // Setting Cancel stops Ctrl+C from ending the process, so the run is ended by the
                // token instead.
                e.Cancel = true;
                cts.Cancel();
            };

            // Result blocks Main until the run finishes; a failure in the run surfaces here
            // wrapped in an AggregateException.
            int exitCode = RunAsync(args, cts.Token).Result;

            if (serverModeMigrationStarted)
            {
                ApplicationConfigurator.ConfigureLogger(() => timeSinceProgramStart.Elapsed);
                ApplicationConfigurator.LogAppInformation(string.Format("Migration exit code: {0}", exitCode));
                ApplicationConfigurator.FlushLog();
            }
            return exitCode;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Only names containing "resources" are answered, with the executing assembly; a
                // null return leaves any other request unresolved.
                if (args.Name.Contains("resources"))
                    return Assembly.GetExecutingAssembly();
                return null;
            }
            catch (Exception e)
            {
                var requestingAssembly = args.RequestingAssembly;
                var requestingAssemblyName = requestingAssembly == null ? null : requestingAssembly.FullName;
                // Failures inside the handler are logged and swallowed, and null is returned as if
                // the name were unknown.
                ApplicationConfigurator.LogError(new MigratorAssemblyResolveException("The OnAssemblyResolve method is failed", args.Name, requestingAssemblyName, e).ToFormattedString());

                return null;
            }
        }

        private static Assembly CurrentDomain_TypeResolve()
        {
            // The combined folder is "/ManicTime/ManicTime/Warehouse\", so the file below resolves
            // to "/ManicTime/ManicTime/Warehouse\ManicTimeClientMigratorV2.exe".
            var mtFolder = Path.Combine("/ManicTime/ManicTime/", @"Warehouse\");
            var assemblyName = "ManicTimeClientMigratorV2";
            var fi = new FileInfo(Path.Combine(mtFolder, string.Format("{0}.exe", assemblyName)));

            if (!fi.Exists)
                throw new MigratorExeNotFoundException(fi.FullName);
            if (IsFileBlocked(fi.FullName))
                UnblockFile(fi.FullName);
            return Assembly.LoadFile(fi.FullName);
        }
    }
}
