/*
 * Registers a scene-graph render object node named LayerOutput whose update and render steps do
 * nothing and whose NeedParent is false. Its sub-pin factory setter ignores its argument, and
 * Dispose only calls the base class.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name="LayerOutput",Category = "RenderObject", SystemName = "flt.dx11.sg.layeroutputsub")]
    public class LayerOutputNode : SceneGraphRenderObjectNode
    {
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override bool NeedParent
        {
            get
            {
                return false;
            }
        }

        
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }
    }
}
