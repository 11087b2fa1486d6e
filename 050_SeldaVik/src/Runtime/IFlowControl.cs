/*
 * Exposes syncObject and a flag saying whether flow control is enabled.
 */
namespace SeldaVik.Runtime
{
    public interface IFlowControl
    {
        object syncObject { get; }

        bool IsFlowControlEnabled { get; }
    }
}
