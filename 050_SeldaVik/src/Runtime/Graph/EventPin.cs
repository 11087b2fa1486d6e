/*
 * Declares callback types for event collectors and typed connections, and a factory that creates
 * named event source, sink and collector pins.
 */
namespace SeldaVik.Runtime.Graph
{
    public delegate void EventPinCollectorDelegate(IEventPinInstance source);
    public delegate void EventPinConnectionDelegate<T>(T state);


    public interface IEventPinFactory
    {
        IEventSourcePin<T> CreateEventSource<T>(string name);
        IEventSinkPin<T> CreateEventSink<T>(string name);
        IEventCollectorPin CreateEventCollector(string name);
    }
}
