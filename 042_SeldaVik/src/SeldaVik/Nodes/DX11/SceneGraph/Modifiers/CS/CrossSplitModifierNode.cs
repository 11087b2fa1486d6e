/*
 * Declares a compute modifier node listed as CrossSplit under Modifiers/Compute, whose shader work
 * is run by the base class under the shader host name CrossSplit. It has no settings of its own,
 * so PrepareShader and Initialized are empty. After each modify pass it refreshes the geometry's
 * dispatchers through the render context and then swaps the geometry's index buffers.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "CrossSplit", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.crosssplit")]
    public class CrossSplitModifierNode : AbstractComputeLibraryModifierNode
    {
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "CrossSplit"; }
        }

        /// <summary>
        /// Direction is switched off for this node, while operator and predicate stay on.
        /// </summary>
        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override bool AllowPredicate
        {
            get { return true; }
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            
        }

        protected override void OnAfterModify(IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        protected override bool PerVertex
        {
            get { return false; }
        }
   }
}
