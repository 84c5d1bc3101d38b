// Stand-in for the logging helpers that the host shares with plug-ins.
using System;
using Finkit.ManicTime.Shared.Logging;

/// <summary>Logs an exception that a plug-in caught and carries on from.</summary>
public static class ExceptionLogger
{
    public static void LogException(Exception exception)
    {
        ApplicationLog.WriteError(exception);
    }
}

namespace Plugins.SharedFile
{
    public static class ExceptionExtensions
    {
        public static void LogError(this Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }
}
