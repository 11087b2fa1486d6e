/*
 * Hybrid modifier node that names ComputeTesselator as its shader host, does nothing before the
 * shader runs, and afterwards updates the geometry's dispatchers and swaps its index buffers.
 */
using SeldaVik.API.DX11;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "TesselatorFunc", Category = "Modifiers", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csmod.tfuncmod")]
    public class TesselatorFuncModNode:AbstractHybridModifierFuncNode
    {
        protected override void Initialized()
        {

        }

        protected override string ShaderHostName
        {
            get { return "ComputeTesselator"; }
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            
        }

        protected override void EndShader(IComputeGeometryObject geometry)
        {
            // This runs after the shader pass. The dispatchers are updated before the index
            // buffers are swapped, so later stages get matching dispatch data and buffers.
            geometry.Geometry.UpdateDispatchers(this.RenderContext);
            geometry.Geometry.SwapIndexBuffers();
        }
    }
}
