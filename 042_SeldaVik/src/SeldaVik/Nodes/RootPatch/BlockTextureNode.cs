/*
 * Passes a texture from its input pin to its output pin while the Enabled parameter is true, and
 * outputs null while it is false. AssignContainer must run first, because it creates the parameter
 * and both pins that Evaluate and NeedsUpdate read. As a lazy evaluator it reports every pin as
 * lazy and asks for updates only while Enabled is set, so a disabled block does not request its
 * input.
 */
using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using FeralTic.DX11;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "Block", Category = "Routing", Unique = false,AlwaysRun=false,SystemName="flt.root.dx11.block")]
    public class BlockTextureNode : IRootNodeInstance, ILazyEvaluator
    {
        IRootNodeContainer container;
        INodeParameter<bool> enabled;
        
        IDataSink<IDxTexture2D> tinput;
        IDataSource<IDxTexture2D> touput;

        object selectedpin;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            enabled = container.CreateParameter<bool>("Enabled", true);
            tinput = container.PinFactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata("Input"));
            touput = container.PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output"));
        }

        public void Evaluate()
        {
            if (this.enabled.Value)
            {
                this.touput.Value = this.tinput.Value;
            }
            else
            {
                // Null is written instead of keeping the previous value, so the output clears as
                // soon as the block is disabled.
                this.touput.Value = null;
            }
        }

        public void Dispose()
        {
        }

     public void PreEvaluate()
        {
    
        }

        public bool IsLazy(object pin)
        {
            return true;
        }

        public bool NeedsUpdate(object pin)
        {
            return enabled.Value;
        }
    }

}
