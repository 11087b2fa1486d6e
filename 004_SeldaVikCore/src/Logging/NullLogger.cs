namespace SeldaVik.Core.Logging
{
    /// <summary>
    /// Discards every message, for a program that keeps no log.
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        public void Log(NotificationSeverity severity, string message)
        {
        }
    }
}
