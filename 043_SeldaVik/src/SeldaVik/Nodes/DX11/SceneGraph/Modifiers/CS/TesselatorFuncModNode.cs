/*
 * Configures a hybrid compute modifier that runs the ComputeTesselator shader host. After the
 * shader pass it refreshes the geometry's dispatchers for the current render context and swaps its
 * index buffers. Initialization and pre-shader setup do nothing.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using SeldaVik.Projects.DX11.Objects;
using SeldaVik.Projects.DX11.Objects.Geometry;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Resources;
using SeldaVik.Core.Graphics.Shapes;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "TesselatorFunc", Category = "Modifiers", SubCategory ="Hybrid", SystemName = "flt.dx11.sg.csmod.tfuncmod")]
    public class TesselatorFuncModNode : AbstractHybridModifierFuncNode
    {

        protected override void Initialized()
        {
            
        }

        protected override string ShaderHostName
        {
            get
            {
                return "ComputeTesselator";
            }
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            
        }

        /// <summary>
        /// Runs after the shader pass on the same geometry object, so both calls act on the output
        /// of this modifier.
        /// </summary>
        protected override void EndShader(IComputeGeometryObject geometry)
        {
            geometry.Geometry.UpdateDispatchers(this.RenderContext);
            geometry.Geometry.SwapIndexBuffers();
        }

    }


}
