/*
 * Draws a compute-geometry input as a triangle list with the "forward.FaceAlpha" effect. The
 * shader gets vertex positions and one per-face weight buffer chosen by a channel index.
 * Initialized builds the input handler, the renderable and two parameters. OnUpdate forwards
 * updates to the connected geometry, and OnRender draws only in frames where the handler reports
 * an interface.
 */
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "AlphaWeight", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.alphaWeight")]
    public class AlphaWeightNode : SceneGraphRenderObjectNode
    {
        GenericHandler<IComputeGeometryObject> computeGeometry;
        SimpleRenderableObject<StructuredGeometry> renderable;

        INodeParameter<SharpDX.Color4> camb;
        INodeParameter<int> weightChannel;
        protected override void Initialized()
        {
            this.computeGeometry = new GenericHandler<IComputeGeometryObject>(Container);

            // The effect lives only inside this using block, so FromEffect must take everything
            // the renderable needs from it here; the renderable's ShaderInstance is released later
            // in Dispose.
            using (var effect = EffectManager.Instance.GetEffect("forward.FaceAlpha"))
            {
                this.renderable = SimpleRenderableObject<StructuredGeometry>.FromEffect(this.Container.RenderDevice, effect, (drawable, ctx) =>
                  {
                      drawable.Bind(ctx, SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                      drawable.Draw(ctx);
                  });
            }
            // The color is attached to the shader variable "color", so OnRender never has to set
            // it.
            this.camb = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color.White)
                .CreateNamedAttachement(this.renderable.ShaderInstance, "color");
            // Index of the face weight buffer that OnRender reads from the geometry's indices; it
            // starts at channel 0.
            this.weightChannel = this.Container.CreateParameter<int>("Weight Channel", 0);
        }

        public override void Dispose()
        {
            this.renderable.ShaderInstance.Dispose();
            base.Dispose();
        }
        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.computeGeometry.HasInterface)
            {
                this.computeGeometry.Interface.Update(this, settings);
            }
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {

            if (this.computeGeometry.HasInterface)
            {
                // Clearing shader stages before and after the draw keeps bindings from other draws
                // out of this one and leaves none behind it.
                this.RenderContext.ClearShaderStages();
                
                var geom = this.computeGeometry.Interface.Geometry;
                // The draw call is generated on the frame's render context before globals are
                // applied and the geometry is handed to the renderable.
                geom.GenerateDrawCall(settings.RenderContext);

                this.renderable.ApplyGlobals(settings);

                this.renderable.SetDrawObject(geom);

                this.renderable.ShaderInstance.SetBySemantic("POSITIONBUFFER", geom.Vertices.PositionBuffer.ShaderView);
                this.renderable.ShaderInstance.SetBySemantic("FACEWEIGHTBUFFER", geom.Indices.GetWeightBuffer(this.weightChannel.Value).ShaderView);

                this.renderable.DrawGeometry(settings, SharpDX.Matrix.Identity, 0);

                this.RenderContext.ClearShaderStages();
            }
        }
    }
}
