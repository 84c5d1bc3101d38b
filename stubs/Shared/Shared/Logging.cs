// Stand-in for the host's application log: writes to the standard error stream.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message)
        {
            Console.Error.WriteLine("INFO " + message);
        }

        public static void WriteError(Exception exception)
        {
            Console.Error.WriteLine("ERROR " + exception.Message);
        }
    }
}
