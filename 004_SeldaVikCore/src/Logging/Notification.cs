/*
 * Immutable pair of a severity and a message text, set once in the constructor; the message is
 * stored without a null check.
 */
namespace SeldaVik.Core.Logging
{
    public class Notification : INotification
    {
        private readonly NotificationSeverity severity;
        private readonly string message;

        public NotificationSeverity Severity { get { return severity; } }
        public string Message { get { return message; } }

        public Notification(NotificationSeverity severity, string message)
        {
            this.severity = severity;
            this.message = message;
        }
    }
}
