/*
 * Draws with the "forward.FaceColorMix" effect and up to two texture resources taken from a
 * multiple-child resource handler. Each update refreshes the effect and every resource child. Each
 * render binds the textures, then lets the effect draw.
 */
using SeldaVik;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "FaceColorMix", Category = "Materials", SubCategory = "Forward", SystemName ="flt.dx11.sg.fmat.dualfacecolor")]
    public class DualFaceColorDrawerNode : SceneGraphRenderObjectNode
    {
        MultipleGenericHandler<IResourceObject> resourceHandler;

        GeometryEffectWithAttachments geometryEffect;

        EffectShaderResourceVariable vartexture;
        EffectShaderResourceVariable vartexture2;


        protected override void Initialized()
        {
            this.resourceHandler = new MultipleGenericHandler<IResourceObject>(this.Container);
            this.geometryEffect = new GeometryEffectWithAttachments(this.Container, "forward.FaceColorMix");

            // Both shader variables are looked up once by name: texture2d takes the first resource
            // and t2 the second.
            this.vartexture = this.geometryEffect.ShaderInstance.Effect.GetVariableByName("texture2d")
                              .AsShaderResource();

            this.vartexture2 = this.geometryEffect.ShaderInstance.Effect.GetVariableByName("t2")
                              .AsShaderResource();

        }

        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            this.geometryEffect.Update(parent, settings);
            // Every connected resource is updated, including any beyond the two that get bound.
            this.resourceHandler.ForEach((r) => r.Update(parent, settings));
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            // With no resource child, the node returns without drawing.
            if (this.resourceHandler.ChildCount > 0) vartexture.SetResource(this.resourceHandler.Children[0].Resource.ShaderView);
            else return;


            // t2 first takes the first child and is overwritten by the second when one exists. One
            // child puts the same texture in both slots; two fill them separately; any further
            // children are not bound.
            if (this.resourceHandler.ChildCount > 0) vartexture2.SetResource(this.resourceHandler.Children[0].Resource.ShaderView);

            if (this.resourceHandler.ChildCount > 1) vartexture2.SetResource(this.resourceHandler.Children[1].Resource.ShaderView);

            this.geometryEffect.Render(parent, settings);
        }

        public override void Dispose()
        {
            base.Dispose();
            this.geometryEffect.Dispose();
        }

    }
}
