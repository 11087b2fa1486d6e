namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Non generic version of the event source pin which allows global access to the state
    /// without an implicit caster. The is only available in this interface.
    /// </summary>
    public interface IEventSourcePin : IEventPinInstance, IPinInstance
    {
        /// <summary>
        /// Takes object, so the type is checked at runtime, not at compile time.
        /// </summary>
        void SetRawState(object state);
        object RawState { get;}
    }

    /// <summary>
    /// Generic version of the source pin which allows compile time type checking for the 
    /// registered type. This is available throughout the framework from nodes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IEventSourcePin<T> : IEventSourcePin
    {
        /// <summary>
        /// Typed setter checked at compile time.
        /// </summary>
        void SetState(T state);
    }
}
