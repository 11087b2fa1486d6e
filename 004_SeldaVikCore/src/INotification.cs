/*
 * A message paired with its NotificationSeverity level.
 */
namespace SeldaVik.Core
{
    public interface INotification
    {
        NotificationSeverity Severity { get; }
        string Message { get; }
    }
}
