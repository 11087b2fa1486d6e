/*
 * Draws a compute-geometry input as triangles with the "forward.FaceColorAlpha" effect, mixing two
 * colors by per-face weights. Values live in a Props object registered with the container. On
 * every render they are pushed to the shader by name, along with positions and two face weight
 * buffers picked by channel index. OnUpdate forwards updates to the connected geometry, and
 * OnRender draws only when the handler reports an interface.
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
    [SceneGraphNode(Name = "ColorWeight", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.coloralphaWeight")]
    public class ColorAlphaWeightNode : SceneGraphRenderObjectNode
    {

        /// <summary>
        /// Plain property bag with no shader attachments, so OnRender must set each value
        /// explicitly every frame.
        /// </summary>
        class Props
        {
            public SharpDX.Color4 Color1 { get; set; }

            public SharpDX.Color4 Color2 { get; set; }

            public int BlendChannel { get; set; }

            public int AlphaChannel { get; set; }

            public bool UseAlpha { get; set; }
        }

        GenericHandler<IComputeGeometryObject> computeGeometry;
        SimpleRenderableObject<StructuredGeometry> renderable;

        Props props = new Props();

        protected override void Initialized()
        {
            this.computeGeometry = new GenericHandler<IComputeGeometryObject>(Container);

            using (var effect = EffectManager.Instance.GetEffect("forward.FaceColorAlpha"))
            {
                this.renderable = SimpleRenderableObject<StructuredGeometry>.FromEffect(this.Container.RenderDevice, effect, (drawable, ctx) =>
                {
                    drawable.Bind(ctx, SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                    drawable.Draw(ctx);
                });
            }

            // Registers this same props instance, so edits made through the node's properties show
            // up when OnRender reads it.
            this.Container.RegisterProperties<Props>(this.props);
        }

        public override void Dispose()
        {
            base.Dispose();
            this.renderable.ShaderInstance.Dispose();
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
                // Shader stages are cleared on both sides of the draw, so bindings from other
                // draws neither leak in nor stay behind.
                this.RenderContext.ClearShaderStages();

                var geom = this.computeGeometry.Interface.Geometry;
                geom.GenerateDrawCall(settings.RenderContext);

                this.renderable.ApplyGlobals(settings);

                this.renderable.SetDrawObject(geom);

                this.renderable.ShaderInstance.SetByName("color1", this.props.Color1);
                this.renderable.ShaderInstance.SetByName("color2", this.props.Color2);
                this.renderable.ShaderInstance.SetByName("UseAlpha", this.props.UseAlpha);

                this.renderable.ShaderInstance.SetBySemantic("POSITIONBUFFER", geom.Vertices.PositionBuffer.ShaderView);
                // AlphaChannel picks the buffer behind FACEWEIGHTBUFFER and BlendChannel the one
                // behind FACEWEIGHTBUFFER2. Both may name the same channel; left at their
                // defaults, both read channel 0.
                this.renderable.ShaderInstance.SetBySemantic("FACEWEIGHTBUFFER", geom.Indices.GetWeightBuffer(this.props.AlphaChannel).ShaderView);
                this.renderable.ShaderInstance.SetBySemantic("FACEWEIGHTBUFFER2", geom.Indices.GetWeightBuffer(this.props.BlendChannel).ShaderView);

                this.renderable.DrawGeometry(settings, SharpDX.Matrix.Identity, 0);

                this.RenderContext.ClearShaderStages();
            }
        }
    }
}
