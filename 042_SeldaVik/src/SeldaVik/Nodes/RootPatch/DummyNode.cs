/*
 * Creates a single texture sink pin named Dummy and does no work in Evaluate or PreEvaluate.
 * IsLazy and NeedSync both return true outside the context's pre-pass and false during it, for any
 * pin passed in.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using FeralTic.DX11.Resources;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode("Dummy", "Outputs", Unique = false, AlwaysRun = true,SystemName="flt.root.dx11.dummy")]
    public class DummyNode : IRootNodeInstance
    {
        IRootNodeContainer container;

        GenericDataSinkPin<DX11Texture2D> pinidx;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container=container;
            this.pinidx = container.PinFactory.CreateDataSink<DX11Texture2D>("Dummy");
        }

        public void Evaluate()
        {
            
        }



        public void PreEvaluate()
        {
        }


        public bool IsLazy(IPinInstance pin)
        {
            return !this.container.Context.PrePass;
        }


        public bool NeedSync(IPinInstance pin)
        {
            return !this.container.Context.PrePass;
        }

        public void Dispose()
        {

        }
    }
}
