/*
 * Implements a multi-sink event pin that accepts only source state types registered through
 * RegisterType, with at most one source per type. It stores each connected source with its inner
 * type so that GetState and HasState can find the state of a given type. Connections and
 * disconnections are announced through StateConnected and StateDisconnected.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graph.Interface
{
    public class RestrictedEventCollectorPin : IEventMultiSinkPin
    {
        /// <summary>
        /// Empty until RegisterType is called, and while it is empty CanConnect refuses every
        /// source.
        /// </summary>
        List<Type> allowedtypes = new List<Type>();
        protected List<IEventSourcePin> sources = new List<IEventSourcePin>();
        /// <summary>
        /// Tracks which inner types are already taken. For example, once a source of int is
        /// connected, a second int source is refused until the first one disconnects.
        /// </summary>
        List<Type> connectedtypes = new List<Type>();

        public RestrictedEventCollectorPin()
        {

        }

        public string Name { get; set; }

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {

            if (otherpin.Direction == PinDirection.Sink) return false;
            var source = ((IEventSourcePin)otherpin);
            if (!allowedtypes.Contains(source.InnerType))
            {
                return false;
            }
            if (connectedtypes.Contains(source.InnerType))
            {
                return false;
            }
            return true;
        }

        public string TypeName => "EventCollector";

        public void Connect(IEventPinInstance otherpin)
        {
            var source = ((IEventSourcePin)otherpin);
            connectedtypes.Add(source.InnerType);
            sources.Add(source);
            StateConnected?.Invoke(otherpin);
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            var source = ((IEventSourcePin)otherpin);
            connectedtypes.Remove(source.InnerType);
            sources.Remove(source);
            StateDisconnected?.Invoke(otherpin);
        }

        public PinDirection Direction => PinDirection.Sink;

        public bool IsConnected => sources.Count > 0;

        public bool HasAllowedTypes => allowedtypes.Count > 0;

        public Type InnerType => GetType();

        public void RegisterType<T>()
        {
            allowedtypes.Add(typeof(T));
        }

        public bool HasState<T>()
        {
            if (connectedtypes.Contains(typeof(T)))
            {
                foreach (var item in sources)
                {
                    if (item.InnerType == typeof(T))
                    {
                        // True only when the connected source of that type holds a non-null state;
                        // a type with no connected source gives false.
                        return item.RawState != null;
                    }
                }
            }
            return false;
        }
        public T GetState<T>()
        {
            foreach (var item in sources)
            {
                if (item.InnerType == typeof(T))
                {
                    return (T)item.RawState;
                }
            }
            // With no source of type T connected the result is default(T), which looks the same as
            // a real default state. HasState tells the two apart when the state is a reference.
            return default(T);
        }

        public event EventPinCollectorDelegate StateConnected;
        public event EventPinCollectorDelegate StateDisconnected;

        public object Tag { get; set; }
    }
}
