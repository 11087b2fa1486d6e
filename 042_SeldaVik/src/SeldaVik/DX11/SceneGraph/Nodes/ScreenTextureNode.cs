/*
 * Draws connected geometry with the "forward.ScreenSpaceUV" effect, which requires a 2D texture
 * resource. A colour parameter, white by default, is bound to the effect's "color" variable. All
 * update and render work goes to the effect wrapper built in Initialized, which must therefore run
 * first.
 */
using SeldaVik.API;
using SeldaVik.Runtime;

using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    using SceneGraph;
    [SceneGraphNode(Name = "ScreenTexture",Category = "Materials",SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.screentexture")]
    public class ScreenTextureNode : SceneGraphRenderObjectNode
    {

   
        GeometryEffectWithAttachments geometryEffect;
        INodeParameter<Color4> camb;

        protected override void Initialized()
        {
            this.camb = this.Container.CreateParameter<Color4>("Color",Color.White);

            this.geometryEffect = new GeometryEffectWithAttachments(this.Container, "forward.ScreenSpaceUV")
                .WithRequiredResource("texture2d")
                .AttachNamed(this.camb, "color");
        }

        protected override void OnUpdate(IRenderObject parent,SceneGraphSettings settings)
        {
            this.geometryEffect.Update(parent, settings);
        }

        protected override void OnRender(IRenderObject parent,SceneGraphSettings settings)
        {
            this.geometryEffect.Render(parent, settings);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The effect wrapper is disposed after the base node's own disposal.
            this.geometryEffect.Dispose();
        }
    }
}
