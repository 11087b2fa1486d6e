namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Non generic version of the event sink pin, so sinks of any state type can be held together.
    /// </summary>
    public interface IEventSinkPin : IEventPinInstance, IPinInstance
    {
    }

    public interface IEventSinkPin<T> : IEventSinkPin
    {
        /// <summary>
        /// Handlers get the typed state of the connection.
        /// </summary>
        event EventPinConnectionDelegate<T> OnConnect;
        event EventPinConnectionDelegate<T> OnDisconnect;
    }
}
