using System;


namespace SeldaVik.Runtime.Graph
{
    public interface IEventPinInstance : IPinInstance
    {
        /// <summary>
        /// InnerType is the state type carried by the pin.
        /// </summary>
        Type InnerType { get; }

        /// <summary>
        /// replace asks whether the connection may take the place of an existing one.
        /// </summary>
        bool CanConnect(IEventPinInstance otherpin, bool replace);


        void Connect(IEventPinInstance otherpin);

        void Disconnect(IEventPinInstance otherpin);
    }

    /// <summary>
    /// A kind of event pin which accepts different types of event sources. Generally used for debug purposes.
    /// </summary>
    public interface IEventMultiSinkPin : IEventPinInstance, IPinInstance
    {
        /// <summary>
        /// HasAllowedTypes reports whether any type has been registered.
        /// </summary>
        bool HasAllowedTypes { get; }

        /// <summary>
        /// Will register a type which will be allowed for multi-connection
        /// </summary>
        void RegisterType<T>();

        /// <summary>
        /// This will return true if any state of a given type is connected
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        bool HasState<T>();

        /// <summary>
        /// Retrieves the most recently connected state which analyzed the inputs and returned the type.
        /// This will always reflect the last connection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T GetState<T>();

        /// <summary>
        /// Raised with the source pin being connected or disconnected.
        /// </summary>
        event EventPinCollectorDelegate StateConnected;
        event EventPinCollectorDelegate StateDisconnected;
    }
}
