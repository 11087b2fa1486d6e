/*
 * Draws the parent geometry with the "forward.ConstantAlign" effect through a
 * GeometryEffectWithAttachments. Update and render calls pass to it unchanged. The node only sets
 * up the effect and a color parameter attached to its "color" variable.
 */
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SharpDX;
using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "AlignColor", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.aligncolor")]
    public class ConstantAlignDrawerNode : SceneGraphRenderObjectNode
    {
        GeometryEffectWithAttachments geometryEffect;

        INodeParameter<SharpDX.Color4> camb;

        protected override void Initialized()
        {
            this.camb = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color.White);
            // The optional resource pairs the names "Render" and "RenderTextured" with the shader
            // variable texture2d. The color parameter is created first so that AttachNamed can
            // link it.
            this.geometryEffect =
                new GeometryEffectWithAttachments(this.Container, "forward.ConstantAlign")
                .WithOptionalResource("Render", "RenderTextured", "texture2d")
                .AttachNamed(camb, "color");
        }

        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            this.geometryEffect.Update(parent, settings);
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            this.geometryEffect.Render(parent, settings);
        }

        public override void Dispose()
        {
            base.Dispose();
            this.geometryEffect.Dispose();
        }
    }
}
