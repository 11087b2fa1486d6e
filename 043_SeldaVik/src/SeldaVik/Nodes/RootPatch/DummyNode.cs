/*
 * Declares an always-run root node whose only member is one texture input pin named Dummy.
 * Evaluate does nothing, and the node creates no outputs.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using FeralTic.DX11.Resources;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name="Dummy",Category="Outputs", SubCategory="DX11", Author="jdoe", AlwaysRun= true, SystemName = "flt.root.dx11.dummy", DoNotCollect=true,  Header="OutputWindow", Help= "Creates a null evaluator to allow to force Automation prepass on a specific part of the subgraph")]
    public class DummyNode : IRootNodeInstance
    {
        IDataSink<DX11Texture2D> pinidx;

        IRootNodeContainer container;



        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;


            this.pinidx = container.CreateDataSink<DX11Texture2D>(new PropertyMetadata("Dummy", 0));
        }

        public void Evaluate()
        {
        }

    }
}
