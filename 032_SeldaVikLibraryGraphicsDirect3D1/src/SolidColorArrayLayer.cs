/*
 * Draws each slice of a geometry spread in one solid color, with the color's alpha scaled by the
 * layer opacity. The constructor builds the pipeline state once, along with a resource table that
 * binds the color constant buffer to pixel slot 0. Draw therefore only attaches them and rewrites
 * the buffer for each slice. SolidColor stores its inputs and returns a command that runs Draw
 * later.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;

    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;

    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    [ServiceImporter]
    public class SolidColorArrayLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        /// <summary>
        /// The pipeline and its binding context come together from the shader collection, and
        /// TryAttachGeometry checks each geometry against that context.
        /// </summary>
        PipelineState pipeline;
        ResourceBindingTable resourceTable;

        DynamicConstantBuffer colorBuffer;
        SolidColorShaders shaders;

        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transforms;
        Spread<Color4> color;
        bool disableZeroAlpha;

        public SolidColorArrayLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SolidColorShaders>(SchaderCollectionStorage.Default);

            this.pipeline = shaders.GetPipelineState(out bindingContext);

            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();

            // The table refers to the buffer by its native pointer, so the buffer has to stay
            // alive while the table is used. Dispose frees both.
            var resourceTableBuilder = new ResourceBindingTableBuilder().AddStaticConstantBufferEntry(colorBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel);
            this.resourceTable = resourceTableBuilder.Build();
        }

        #region OperatorNode Node
        [MetadataAttribute
        (
            "flt.library.graphics.direct3d11.layers.solidcolorarray",
            "SolidColorArray",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = ""
        )]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor
        (
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            [DefaultAttribute(1f)] Spread<Color4> color,
            bool disableZeroAlpha = false
        )
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.transforms = transform;
            this.color = color;
            this.disableZeroAlpha = disableZeroAlpha;

            return RenderLayerItem.Command("Draw Solid Color Array", Draw);
        }
        #endregion

        private unsafe void Draw(RenderLayerContext layerContext)
        {
            int drawCount = SpreadUtilities.SpreadMax(geometry, transforms, color);

            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            // The render state and pipeline are set once around the whole loop rather than per
            // slice.
            if (renderState != null)
            {
                ctx.PushState(renderState);
            }

            ctx.SetPipelineStateRef(ref pipeline);
            ctx.ResourceBindings.AttachTable(ref resourceTable);

            // With a null geometry spread nothing is drawn, but the render state is still pushed
            // and popped.
            if (geometry != null)
            {
                for (int i = 0; i < drawCount; i++)
                {                    
                    Geometry t_geometry = geometry[i];
                                        
                    // A geometry that does not attach is skipped, and the color buffer and world
                    // matrix are left untouched for it.
                    if (ctx.TryAttachGeometry(t_geometry, bindingContext))
                    {
                        Color4 t_color = color[i];
                        bool draw = true;

                        // Layer opacity multiplies only the alpha, so alpha 0.5 at opacity 0.4
                        // gives 0.2 and RGB stays as is.
                        t_color.Alpha = t_color.Alpha * layerContext.Opacity;

                        // The zero check runs after the opacity multiply, so with disableZeroAlpha
                        // set, a layer opacity of 0 skips every slice.
                        if (disableZeroAlpha)
                            if(t_color.Alpha == 0)
                                draw = false;

                        if (draw)
                        {
                            // The color is copied from the local by its address, which is why Draw
                            // is unsafe. It is written before the geometry draws so the pixel
                            // shader sees this slice's color.
                            ctx.WriteConstantBufferIntPtr(colorBuffer, &t_color, sizeof(Color4));

                            layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref transforms.GetSliceRef(i));

                            t_geometry.Draw(ctx);
                        }
                    }
                }
            }

            if (renderState != null)
            {
                ctx.PopState();
            }
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.resourceTable);
        }
    }
}
