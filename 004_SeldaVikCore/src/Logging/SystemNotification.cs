/*
 * Defines adding and removing notifications tagged with their source, plus an implementation whose
 * methods do nothing, for places where notifications should be ignored.
 */
namespace SeldaVik.Core.Logging
{
    public interface ISystemNotification
    {
        void AddNotification(object source, INotification notification);

        void RemoveNotification(object source, INotification notification);
    }

    public sealed class NullSystemNotification : ISystemNotification
    {
        public void AddNotification(object source, INotification notification)
        {
        }

        public void RemoveNotification(object source, INotification notification)
        {
        }
    }
}
