/*
 * Declares the base pin factory, with begin and end bulk update calls and deletion of a given pin.
 */
using SeldaVik.Runtime.Graph;

namespace SeldaVik.API
{
    public interface IPinFactory
    {
        void BeginBulkUpdate();
        void EndBulkUpdate();

        void DeletePin(IPinInstance pin);
    }
}
