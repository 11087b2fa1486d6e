/*
 * Defines three event pin kinds: a typed source that holds a state value and counts its
 * connections, a typed sink that takes one matching source at a time, and an untyped collector
 * that takes any number of distinct sources. On connect and disconnect, the sink passes the
 * source's state to its subscribers and the collector passes the source pin itself. A source's
 * connected flag comes only from its counter.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graph.Interface
{
    public class EventSinkPin<T> : IEventSinkPin<T>
    {
        public EventSinkPin()
        {

        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            // Accepts only an EventSourcePin of the same T, and only while no source is attached.
            // The replace flag is not consulted, so a connected sink must be disconnected before
            // it can accept another source.
            return otherpin is EventSourcePin<T> && source == null;
        }

        public string TypeName
        {
            get
            {
                return typeof(T).FullName;
            }
        }

        public void Connect(IEventPinInstance otherpin)
        {
            source = ((EventSourcePin<T>)otherpin);
            // Subscribers receive whatever State holds at the moment of connection.
            OnConnect?.Invoke(source.State);
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            // The handler runs before source is cleared, so it can still be given the source's
            // state.
            OnDisconnect?.Invoke(source.State);
            source = null;
        }

        public PinDirection Direction => PinDirection.Sink;

        public bool IsConnected
        {
            get
            {
                return source != null;
            }
        }

        public event EventPinConnectionDelegate<T> OnConnect;
        public event EventPinConnectionDelegate<T> OnDisconnect;

        public Type InnerType => typeof(T);

        protected EventSourcePin<T> source = null;
    }

    public class EventCollectorPin : IEventCollectorPin
    {
        protected List<IEventPinInstance> sources = new List<IEventPinInstance>();

        public EventCollectorPin()
        {

        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public event EventPinCollectorDelegate OnConnect;
        public event EventPinCollectorDelegate OnDisconnect;

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            if (otherpin.Direction == PinDirection.Sink) return false;
            // Accepts any pin that is not a sink, whatever its type, but the same pin cannot be
            // added twice.
            return !sources.Contains(otherpin);
        }

        public string TypeName => "EventCollector";

        public void Connect(IEventPinInstance otherpin)
        {
            sources.Add(otherpin);
            OnConnect?.Invoke(otherpin);
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            sources.Remove(otherpin);
            OnDisconnect?.Invoke(otherpin);
        }

        public PinDirection Direction => PinDirection.Sink;

        public bool IsConnected => sources.Count > 0;

        /// <summary>
        /// Reports the collector's own runtime type rather than a payload type.
        /// </summary>
        public Type InnerType => GetType();
    }

    public class EventSourcePin<T> : IEventSourcePin<T>
    {
        /// <summary>
        /// Connect increments this and Disconnect decrements it. IsConnected stays true while it is
        /// above zero; for example, after two connects and one disconnect the pin is still
        /// connected.
        /// </summary>
        private int connectioncount = 0;
        public EventSourcePin()
        {

        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public T State { get; protected set; }

        public object RawState => State;

        /// <summary>Sets the raw state, do not call if you need the state sinks to be updated</summary>
        /// <param name="raw">The state value</param>
        public void SetRawState(object raw)
        {
            State = (T)raw;
        }

        /// <summary>Sets the state</summary>
        /// <param name="state">The state value</param>
        public void SetState(T state)
        {

            // Only stores the value; nothing in this class notifies the connected sinks.
            State = state;
        }

        public bool CanConnect(IEventPinInstance otherpin, bool replace)
        {
            // Accepts any typed sink of the same T, any collector and any multi-sink, without
            // looking at the connections it already has.
            return (otherpin is IEventSinkPin<T>) || (otherpin is IEventCollectorPin) || (otherpin is IEventMultiSinkPin);
        }

        public string TypeName
        {
            get
            {
                return typeof(T).FullName;
            }
        }

        public void Connect(IEventPinInstance otherpin)
        {
            connectioncount++;
        }

        public void Disconnect(IEventPinInstance otherpin)
        {
            connectioncount--;
        }

        public PinDirection Direction => PinDirection.Source;

        public bool IsConnected
        {
            get
            {
                return connectioncount > 0;
            }
        }

        public Type InnerType => typeof(T);
    }
}
