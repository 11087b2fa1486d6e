/*
 * Hybrid generator node whose behaviour comes from AbstractHybridGeneratorNode. It supplies only
 * the shader host name "Tesselator" and leaves the Initialized hook empty, so no extra setup runs
 * after initialization.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Runtime;
using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.Core.DX11.Logic;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Rendering;
using SeldaVik.DX11.Resources;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "TesselatorFunc", Category = "Hybrid", SubCategory = "Generators", SystemName = "flt.dx11.sg.csmod.tfunc")]
    public class TesselatorFuncNode : AbstractHybridGeneratorNode
    {
        protected override void Initialized()
        {

        }

        protected override string ShaderHostName
        {
            get { return "Tesselator"; }
        }
    }
}
