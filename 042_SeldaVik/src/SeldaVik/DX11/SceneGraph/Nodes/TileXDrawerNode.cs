/*
 * Draws the parent geometry with the "forward.PlaneSide" effect, with an optional texture2d
 * resource. Three parameters, color, UV start and UV width, are each attached by name to a shader
 * variable. Update and render calls pass straight to the GeometryEffectWithAttachments.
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
    [SceneGraphNode(Name = "TileX", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.tileX")]
    public class TileXDrawerNode : SceneGraphRenderObjectNode
    {
        GeometryEffectWithAttachments geometryEffect;

        INodeParameter<SharpDX.Color4> camb;
        INodeParameter<float> uvStart;
        INodeParameter<float> uvWidth;

        protected override void Initialized()
        {
            this.camb = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color.White);
            this.uvStart = this.Container.CreateParameter<float>("UV Start", 0f);
            // Width defaults to 1.01 and start to 0. Both reach the shader only through the
            // uvStart and uvWidth attachments below.
            this.uvWidth = this.Container.CreateParameter<float>("UV Width", 1.01f);
            // The parameters are created before the effect so AttachNamed can link them; the
            // result of the whole chain is what gets stored.
            this.geometryEffect =
                new GeometryEffectWithAttachments(this.Container, "forward.PlaneSide")
                .WithOptionalResource("Render", "RenderTextured", "texture2d")
                .AttachNamed(camb, "color")
                .AttachNamed(uvStart, "uvStart")
                .AttachNamed(uvWidth, "uvWidth");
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
