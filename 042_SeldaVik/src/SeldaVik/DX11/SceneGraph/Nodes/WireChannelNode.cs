/*
 * Draws the vertices of a connected compute geometry as points in a forward pass, coloring them
 * from a palette and taking per-vertex alpha from one of the geometry's weight buffers.
 * Initialized builds the renderable from the effect, attaches the Props values to its shader
 * instance and looks up the three buffer variables. OnUpdate lets the geometry refresh, and
 * OnRender binds positions, palette and the chosen weight buffer, then draws with an optional
 * transform. With no geometry connected, both OnUpdate and OnRender do nothing.
 */
using System;
using System.ComponentModel;
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime.Attributes;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    /// <summary>
    /// WireChannel.
    /// </summary>
    [SceneGraphNode(Name = "WireChannel", SystemName = "flt.dx11.sg.fmat.wirechannel", Category = "Materials", SubCategory = "Forward")]
    public class WireChannelNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// This is the one input that rendering depends on; OnUpdate and OnRender both check it
        /// first.
        /// </summary>
        private GenericHandler<IComputeGeometryObject> computeGeometry;

        private GenericHandler<ITransformObject> transformObject;
        
        private GenericHandler<IColorPaletteFactory> colorPaletteHandler;

        private SimpleRenderableObject<StructuredGeometry> renderable;

        /// <summary>
        /// Fallback palette with a single white entry, used when no palette factory is connected.
        /// </summary>
        private DX11StructuredBuffer colorPalette;

        #region Props

        /// <summary>
        /// Holds the values exposed on the node. Color and ShiftColor carry NamedAttachment names
        /// for the shader instance; AlphaChannel has none and is read in OnRender to pick a weight
        /// buffer.
        /// </summary>
        private class Props
        {
            public Props()
            {
                // Color starts white, and ShiftColor and AlphaChannel start at 0, so weight buffer
                // 0 is used by default.
                this.Color = Color4.White;
            }

            [Name("Color")]
            [NamedAttachment("col")]
            public Color4 Color
            {
                get; set;
            }

            [Name("Shift Color")]
            [NamedAttachment("shiftColor")]
            public int ShiftColor
            {
                get; set;
            }

            [Name("Alpha Channel")]
            public int AlphaChannel
            {
                get; set;
            }
        }

        private Props properties = new Props();

        #endregion

        protected override void Initialized()
        {
            this.computeGeometry = new GenericHandler<IComputeGeometryObject>(Container);
            this.colorPaletteHandler = new GenericHandler<IColorPaletteFactory>(Container);

            this.transformObject = new GenericHandler<ITransformObject>(Container);

            using (var effect = EffectManager.Instance.GetEffect("forward.WireChannel"))
            {
                this.renderable = SimpleRenderableObject<StructuredGeometry>.FromEffect(
                    this.Container.RenderDevice, effect, (drawable, ctx) =>
                    {
                        // The geometry's vertices are bound explicitly as a point list, so every
                        // vertex is drawn as one point whatever topology the geometry itself uses.
                        drawable.Vertices.GenerateVertexDrawCall(ctx);
                        drawable.BindVertex(ctx, SharpDX.Direct3D.PrimitiveTopology.PointList);
                        drawable.Vertices.DrawVertex(ctx);
                    });
            }

            // Must come after the renderable is created, because it binds the properties to that
            // shader instance.
            this.Container.CreateAttachedProperties(properties, this.renderable.ShaderInstance);
            this.colorPalette = DX11StructuredBuffer.CreateImmutable(this.Container.RenderDevice, new Color4[] {Color4.White});
            
            // Resolved by name once here; OnRender only sets resources on these variables.
            positionBufferVar = this.renderable.ShaderInstance.Effect.GetVariableByName("PositionBuffer").AsShaderResource();
            colorBufferVar = this.renderable.ShaderInstance.Effect.GetVariableByName("ColorBuffer").AsShaderResource();
            alphaBufferVar = this.renderable.ShaderInstance.Effect.GetVariableByName("AlphaBuffer").AsShaderResource();
        }

        public override void Dispose()
        {
            this.renderable.ShaderInstance.Dispose();
            base.Dispose();
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.computeGeometry.HasInterface)
            {
                // Receives this node as parent so the geometry can refresh its buffers for this
                // frame.
                this.computeGeometry.Interface.Update(this, settings);
            }
        }


        private EffectShaderResourceVariable positionBufferVar;
        private EffectShaderResourceVariable colorBufferVar;
        private EffectShaderResourceVariable alphaBufferVar;

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.computeGeometry.HasInterface)
            {
                // Cleared before and after the draw so stale bindings do not carry into or out of
                // it.
                RenderContext.ClearShaderStages();

                var geom = this.computeGeometry.Interface.Geometry;
                // Prepared on the frame's render context before the geometry is handed to the
                // renderable.
                geom.GenerateDrawCall(settings.RenderContext, 1);

                this.renderable.ApplyGlobals(settings);
                this.renderable.SetDrawObject(geom);


                // The palette factory is checked on every frame; without one, the single white
                // entry is bound.
                var palette = this.colorPaletteHandler.HasInterface ? this.colorPaletteHandler.Interface.Palette.Buffer : this.colorPalette;



                positionBufferVar.SetResource(geom.Vertices.PositionBuffer.ShaderView);
                colorBufferVar.SetResource(palette.ShaderView);
                // AlphaChannel selects the weight buffer that feeds alpha; for example, a value of
                // 2 binds GetWeightBuffer(2).
                alphaBufferVar.SetResource(geom.Vertices.GetWeightBuffer(properties.AlphaChannel).ShaderView);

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
