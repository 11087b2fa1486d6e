namespace SeldaVik.Runtime
{
    /// <summary>
    /// Node instances implementing this interface will be notified when after a connection change occurs in the container
    /// </summary>
    public interface IConnectionListener
    {
        /// <summary>
        /// Called with no arguments; the listener must query its own connections.
        /// </summary>
        void ConnectionsChanged();
    }
}
