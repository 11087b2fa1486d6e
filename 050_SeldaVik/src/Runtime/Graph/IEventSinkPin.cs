namespace SeldaVik.Runtime.Graph
{
    public interface IEventSinkPin<T> : IEventSinkPin
    {
        /// <summary>
        /// Handlers get the typed state of the connection.
        /// </summary>
        event EventPinConnectionDelegate<T> OnConnect;
        event EventPinConnectionDelegate<T> OnDisconnect;
    }
}
