using System;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    /// <summary>The application log of the migrator: lines on the standard error stream, with the time since the start.</summary>
    public partial class ApplicationConfigurator
    {
        private static Func<TimeSpan> elapsed = () => TimeSpan.Zero;

        public static void ConfigureLogger(Func<TimeSpan> timeSinceStart)
        {
            elapsed = timeSinceStart;
        }

        public static void LogAppInformation(string message)
        {
            Console.Error.WriteLine($"[{elapsed():hh\\:mm\\:ss\\.fff}] INFO {message}");
        }

        public static void LogError(string message)
        {
            Console.Error.WriteLine($"[{elapsed():hh\\:mm\\:ss\\.fff}] ERROR {message}");
        }

        public static void FlushLog()
        {
            Console.Error.Flush();
        }

        /// <summary>A server document without an owner takes the owner that its row names.</summary>
        public static void SetFirstIfDefaultOwner(SourceServerDocument serverDocument, string owner)
        {
            if (string.IsNullOrEmpty(serverDocument.Owner))
                serverDocument.Owner = owner;
        }
    }
}
