/*
 * Declares a compute modifier node listed as SplitFace, run by the base class under the shader
 * host name SplitFace, with direction, operator and predicate all allowed. Initialized creates a
 * float Threshold parameter with a default of 0.1 on the container, and PrepareShader sets no
 * shader values. After each modify pass, the geometry's dispatchers are refreshed through the
 * render context and then its index buffers are swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "SplitFace", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.splitface")]
    public class SplitFaceCSModifierNode : AbstractComputeLibraryModifierNode
    {
        INodeParameter<float> threshold;
        protected override void Initialized()
        {
            threshold = this.Container.CreateParameter<float>("Threshold", 0.1f);
        }

        protected override string ShaderHostName
        {
            get { return "SplitFace"; }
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
