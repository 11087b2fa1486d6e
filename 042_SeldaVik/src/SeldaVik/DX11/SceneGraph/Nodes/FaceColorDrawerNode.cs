/*
 * Draws the parent geometry with the "forward.ConstantAlign" effect, an optional texture2d
 * resource and a "Color" parameter attached to the shader's "color" variable. Update and render
 * calls pass straight to the GeometryEffectWithAttachments.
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
    [SceneGraphNode(Name = "FaceColor", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.facecolor")]
    public class FaceColorDrawerNode : SceneGraphRenderObjectNode
    {
        GeometryEffectWithAttachments geometryEffect;

        INodeParameter<SharpDX.Color4> color;

        protected override void Initialized()
        {
            this.color = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color.White);
            // The white-by-default parameter already exists when AttachNamed links it to the
            // variable.
            this.geometryEffect =
                new GeometryEffectWithAttachments(this.Container, "forward.ConstantAlign")
                .WithOptionalResource("Render", "RenderTextured", "texture2d")
                .AttachNamed(color, "color");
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
            // The base node is disposed before the wrapped effect.
            base.Dispose();
            this.geometryEffect.Dispose();
        }
    }
}
