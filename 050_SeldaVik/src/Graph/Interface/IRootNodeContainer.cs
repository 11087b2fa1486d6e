/*
 * Joins the root container with its root pin factory, data and event pin creation, and named flow
 * control entries whose order defaults to 100000.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public interface IRootNodeContainer : INodeContainer<IRootPatchPinFactory>, IDataPinFactory, IEventPinFactory
    {
        void AppendFlowControl(string name, bool defaultValue, int order = 100000);
    }
}
