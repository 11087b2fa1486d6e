/*
 * Supplies a RenderState built from node parameters. AssignContainer creates Blend, Depth and
 * Rasterizer choices whose options are the names and keys of the device's blend, depth-stencil and
 * rasterizer state collections. It also creates a "Stencil ref" integer and a "Bias" float, both
 * defaulting to 0. Reading State looks up the three states by their currently selected strings and
 * copies the stencil reference into the result.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using System.ComponentModel;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "StateBias", Category = "Controllers", SystemName = "flt.dx11.sg.renderstatebias")]
    public class RenderStateBiasNode : ISceneGraphNodeInstance, IStateObject
    {
        IEnumParameter blend;
        IEnumParameter depth;
        IEnumParameter raster;

        INodeParameter<int> depthref;
        INodeParameter<float> bias;

        RenderDevice device;


        /// <summary>
        /// A single instance refilled on every read of State, so callers receive the same object
        /// each time and see its values change on later reads.
        /// </summary>
        RenderState state;

        #region ISceneGraphNodeInstance implementation

        ISceneGraphNodeContainer Container;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;

            Container.BindInterface<IStateObject>(this);

            device = container.RenderDevice;
            state = new RenderState();

            blend = container.CreateEnumParameter("Blend");
            // The option lists are taken from the device at the moment the container is assigned.
            blend.SetEnum(new DynamicEnum(device.BlendStates.EnumName, device.BlendStates.StateKeys));

            depth = container.CreateEnumParameter("Depth");
            depth.SetEnum(new DynamicEnum(device.DepthStencilStates.EnumName, device.DepthStencilStates.StateKeys));

            raster = container.CreateEnumParameter("Rasterizer");
            raster.SetEnum(new DynamicEnum(device.RasterizerStates.EnumName, device.RasterizerStates.StateKeys));

            depthref = container.CreateParameter<int>("Stencil ref", 0);
            bias = container.CreateParameter<float>("Bias", 0);
        } 
        #endregion

        public void Dispose()
        {
        }



        #region IStateObject Members

        public RenderState State
        {
            get
            {
                // The lookups happen on every read, so a changed selection takes effect without
                // any change event.
                state.Blend = device.BlendStates.GetState(this.blend.ValueAsString);
                state.Rasterizer = device.RasterizerStates.GetState(this.raster.ValueAsString);
                state.DepthStencil = device.DepthStencilStates.GetState(this.depth.ValueAsString);
                state.DepthStencilReference = this.depthref.Value;

                return state;
            }
        }

        #endregion
    }
}
