/*
 * Lets sinks be attached to and detached from a log source such as CompositeLogger.
 */
namespace SeldaVik.Core.Application
{
    public interface ILogSource
    {
        void AttachSink(ILogEventSink sink);
        void DetachSink(ILogEventSink sink);
    }
}
