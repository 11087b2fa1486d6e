/*
 * Extends the node container with a pin factory whose type each container kind fixes.
 */
namespace SeldaVik.API
{
    public interface INodeContainer<TPinFactory> : INodeContainer where TPinFactory : IPinFactory
    {
        TPinFactory PinFactory { get; }
    }
}
