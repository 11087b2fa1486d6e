/*
 * Declares a compute modifier node listed as Field, run by the base class under the shader host
 * name Field, with no settings of its own, so Initialized and PrepareShader do nothing. It allows
 * direction, operator and predicate. After each modify pass it refreshes the geometry's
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
   [SceneGraphNode(Name = "Field", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.field")]
    public class FieldCSModifierNode : AbstractComputeLibraryModifierNode
    {
        protected override void Initialized()
        {

        }

        protected override string ShaderHostName
        {
            get { return "Field"; }
        }

        protected override bool AllowDirection
        {
            get { return true; }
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

        /// <summary>
        /// The base class is told false for PerVertex.
        /// </summary>
        protected override bool PerVertex
        {
            get { return false; }
        }
   }
}
