/*
 * Two root-patch nodes whose Evaluate and Dispose do nothing. DummyTest creates a float "Output"
 * source and a float "Input" sink through PinFactory. DNP only stores its container.
 */
namespace SeldaVik.Nodes.RootPatch
{
    using SeldaVik.API;

    using SeldaVik.Graph.Interface;
    using SeldaVik.Graph.Model;
    using SeldaVik.Core.Model;
    using SeldaVik.API.Graph;
    using SeldaVik.Core.Model.Timeliner;

    [RootPatchNode(Name = "DummyTest", Category = "System", Unique = false, SystemName = "flt.root.dummytest")]
    public class DummyTestNode : IRootNodeInstance
    {
        private IRootNodeContainer container;

        public DummyTestNode()
        {

        }

        public void Evaluate()
        {

        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // The created pins are not kept in fields, so this class neither reads nor writes them
            // after creation.
            container.PinFactory.CreateDataSource<float>(new Runtime.Graph.PropertyMetadata("Output"));
            container.PinFactory.CreateDataSink<float>(new Runtime.Graph.PropertyMetadata("Input"));
        }

        public void Dispose()
        {

        }

    }

    [RootPatchNode(Name = "DNP", Category = "System", Unique = false, SystemName = "flt.root.dnp")]
    public class DNPNode : IRootNodeInstance
    {
        private IRootNodeContainer container;

        public DNPNode()
        {

        }

        public void Evaluate()
        {

        }

        public void AssignContainer(IRootNodeContainer container)
        {
            // The container is stored, and no pins or parameters are created for this node.
            this.container = container;
        }

        public void Dispose()
        {

        }

    }
}
