/*
 * Draws the discs described by connected descriptor nodes in a forward pass. OnUpdate gathers the
 * DiscData of each enabled descriptor into a reusable list and uploads it to a dynamic structured
 * buffer. OnRender binds that buffer and a color palette to the effect and issues one draw of
 * list.Count vertices on null geometry, using a single-control-point patch topology, so each disc
 * is one patch point and its shape comes from the effect. An optional transform input supplies the
 * world matrix.
 */
using System;
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Collections;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Nodes.DX11.SceneGraph.Resources;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    /// <summary>
    /// DiskRenderer.
    /// </summary>
    [SceneGraphNode(Name = "DiscRenderer", SystemName = "flt.dx11.sg.fmat.discrenderer", Category = "Materials",
        SubCategory = "Forward")]
    public class DiscRendererNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// Several descriptors may connect; Children is read up to ChildCount on each update.
        /// </summary>
        private MultipleGenericHandler<IDiscDescriptor> discData;
        private GenericHandler<IColorPaletteFactory> colorPaletteHandler;
        /// <summary>
        /// Reused on every update. Its capacity of 1024 equals the disc buffer size, so
        /// InternalArray can be written to the buffer directly.
        /// </summary>
        private AppendOnlyList<DiscData> list = new AppendOnlyList<DiscData>(1024);

        private SimpleRenderableObject<DX11NullGeometry> renderable;

        private GenericHandler<ITransformObject> transformObject;

        /// <summary>
        /// Fallback palette holding a single white color, used when no palette factory is
        /// connected.
        /// </summary>
        private DX11StructuredBuffer colorPalette;
        private DX11StructuredBuffer discBuffer;
        private DX11NullGeometry nullGeom;

        private EffectShaderResourceVariable DataBufferVar;
        private EffectShaderResourceVariable colorBufferVar;

        protected override void Initialized()
        {
            this.discData = new MultipleGenericHandler<IDiscDescriptor>(Container);
            this.colorPaletteHandler = new GenericHandler<IColorPaletteFactory>(Container);

            this.transformObject = new GenericHandler<ITransformObject>(Container);

            // The effect handle is released once the renderable has been built from it; the
            // renderable's ShaderInstance is disposed in Dispose.
            using (var effect = EffectManager.Instance.GetEffect("forward.DiscRenderer"))
            {
                this.renderable = SimpleRenderableObject<DX11NullGeometry>.FromEffect(
                    this.Container.RenderDevice, effect, (drawable, ctx) =>
                    {
                        drawable.Bind(ctx, null);
                        // list.Count is read when the draw runs, not when the lambda is created,
                        // so it reflects the latest OnUpdate. For example, three descriptors with
                        // one disabled give list.Count 2 and a draw of two vertices.
                        ctx.Context.Draw(list.Count, 0);
                    });
            }


            this.colorPalette = DX11StructuredBuffer.CreateImmutable(this.Container.RenderDevice, new Color4[] {Color4.White});
            this.discBuffer = DX11StructuredBuffer.CreateDynamic<DiscData>(this.Container.RenderDevice, 1024);
            this.nullGeom = new DX11NullGeometry(Container.RenderDevice);
            // With one control point per patch and no vertex buffer, each vertex index stands for
            // one disc.
            this.nullGeom.Topology = SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints;

            DataBufferVar = this.renderable.ShaderInstance.Effect.GetVariableByName("DataBuffer").AsShaderResource();
            colorBufferVar = this.renderable.ShaderInstance.Effect.GetVariableByName("ColorBuffer").AsShaderResource();
        }

        public override void Dispose()
        {
            this.renderable.ShaderInstance.Dispose();
            base.Dispose();
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // Cleared first so that descriptors disabled or disconnected since the last update
            // drop out.
            list.Clear();


            var children = discData.Children;
            for (var i = 0; i < discData.ChildCount; i++)
            {
                // Extra descriptors are dropped without notice: with a 1024-element buffer and
                // 1500 enabled children, only the first 1024 in child order are kept.
                if (children[i].Enabled && list.Count < this.discBuffer.ElementCount)
                {
                    list.Add(children[i].DiscData);
                }
            }

            // Writes only the filled part of the backing array. With zero discs a zero-length
            // write still happens, and OnRender then skips drawing.
            this.discBuffer.WriteData(settings.RenderContext, list.InternalArray, list.Count);
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (list.Count > 0)
            {
                // Clearing before and after the draw keeps other nodes' shader bindings out of
                // this draw and keeps this node's buffers out of later draws.
                RenderContext.ClearShaderStages();

                this.renderable.ApplyGlobals(settings);
                this.renderable.SetDrawObject(this.nullGeom);

                // Palette is read on every render; for the four-color palette node, that read also
                // re-uploads its colors.
                var palette = this.colorPaletteHandler.HasInterface ? this.colorPaletteHandler.Interface.Palette.Buffer : this.colorPalette;

                DataBufferVar.SetResource(this.discBuffer.ShaderView);
                colorBufferVar.SetResource(palette.ShaderView);

                // Stays identity unless a transform is connected.
                var matrix = Matrix.Identity;

                if (transformObject.HasInterface)
                {
                    matrix = transformObject.Interface.Matrix;
                }

                this.renderable.DrawGeometry(settings, matrix, 0);

                RenderContext.ClearShaderStages();
            }
        }
    }
}
