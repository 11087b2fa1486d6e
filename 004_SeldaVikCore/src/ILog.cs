/*
 * Severity levels ordered from Debug up to Critical, plus a logger contract and a sink that
 * receives pushed messages with their severity.
 */
namespace SeldaVik.Core
{
    public enum NotificationSeverity
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
    
    public interface ILogger
    {
        void Log(NotificationSeverity severity, string message);
    }

    public interface ILogEventSink
    {
        void Push(NotificationSeverity severity, string message);
    }
}
