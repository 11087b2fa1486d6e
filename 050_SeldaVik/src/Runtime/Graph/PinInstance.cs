/*
 * Declares the base of every pin: a settable name, a Sink or Source direction, and its connection
 * state.
 */
namespace SeldaVik.Runtime.Graph
{
    public enum PinDirection
    {
        Sink, Source
    }

    public interface IPinInstance
    {
        string Name { get; set; }

        PinDirection Direction { get; }

        bool IsConnected { get; }
    }
}
