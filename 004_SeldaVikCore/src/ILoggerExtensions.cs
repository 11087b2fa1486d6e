/*
 * Adds logging helpers: one formats a message before logging it, the other logs an exception's
 * message at Error severity.
 */
using System;

namespace SeldaVik.Core
{
    public static class ILoggerExtensions
    {
        public static void LogFormat(this ILogger logger, NotificationSeverity severity, string format, params object[] args)
        {
            // string.Format throws FormatException if the format refers to more arguments than
            // were given.
            logger.Log(severity, string.Format(format, args));
        }

        public static void LogExceptionMessage(this ILogger logger, Exception ex)
        {
            logger.Log(NotificationSeverity.Error, ex.Message);
        }
    }
}
