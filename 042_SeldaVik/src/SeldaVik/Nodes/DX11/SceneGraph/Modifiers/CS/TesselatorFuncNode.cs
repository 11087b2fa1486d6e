/*
 * Hybrid generator node that only supplies the shader host name "Tesselator" to its generator base
 * class and adds no setup of its own.
 */
using SeldaVik.API.DX11;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "TesselatorFunc", Category = "Hybrid", SubCategory = "Generators", SystemName = "flt.dx11.sg.csmod.tfunc")]
    public class TesselatorFuncNode:AbstractHybridGeneratorNode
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
