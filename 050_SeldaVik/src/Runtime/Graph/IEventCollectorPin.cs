/*
 * Declares an event pin that raises OnConnect and OnDisconnect with the pin concerned.
 */
namespace SeldaVik.Runtime.Graph
{
    public interface IEventCollectorPin : IEventPinInstance, IPinInstance
    {
        event EventPinCollectorDelegate OnConnect;
        event EventPinCollectorDelegate OnDisconnect;
    }
}
