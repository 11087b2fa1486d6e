/*
 * Draws one geometry with a tinted 2D texture whose coordinates pass through a texture transform.
 * The constructor builds a pipeline, two dynamic constant buffers and a resource binding table.
 * The table holds the color buffer at pixel slot 0, the texture-transform buffer at vertex slot 0,
 * one pixel shader-resource slot and one pixel sampler slot. SolidColor caches its inputs and
 * returns a command. Draw then fills the buffers, writes the sampler and texture into the table,
 * attaches it, draws and detaches it. Dispose releases the shader collection, the table and both
 * buffers.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SeldaVik.Core.Collections;
    using SharpDX;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics;
    using SharpDX.Direct3D11;
    using Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using Core.Attributes;
    using Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11.Algorithms;
    using SharpDX.DXGI;
    using Core;

    [ServiceImporter]
    public class TexturedLayer : IDisposable
    {
        public TexturedLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>();
            this.pipeline = this.shaders.GetPipelineState_Sample_Transform_UV(out this.bindingContext);
            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Matrix>();

            // The table refers to the constant buffers by their native pointers, so the buffers
            // must outlive it; Dispose frees the table before the buffers.
            this.resourceTable = new ResourceBindingTableBuilder()
                .AddStaticConstantBufferEntry(this.colorBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(this.ttBuffer.NativePointer, 0, ResourceBindingStageFlags.Vertex)
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawtextured", "DrawTextured", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Geometry geometry,
            Matrix transform,
            Matrix textureTransform,
            Texture2dReadView textureView,
            SamplerState samplerState,
            
            [Default(1.0f)]
            Color4 color,
            bool enabled = true
            )
        {
            // Stored for Draw; a later call replaces them before the next draw.
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.textureReadView = textureView;
            this.transform = transform;
            this.tt = textureTransform;
            this.samplerState = samplerState;
            this.enabled = enabled;

            return RenderLayerItem.Command(
                "Draw Textured",
                 Draw
                );
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // If enabled is false or there is no geometry, drawing is skipped entirely.
            if ((this.geometry != null) && (this.enabled))
            {
                Direct3D11GraphicsContext context = layerContext.GraphicsContext;
                // The render-state push, pipeline and bindings happen only after the geometry
                // attaches, so the matching pop and detach stay inside this block.
                if (context.TryAttachGeometry(this.geometry, bindingContext))
                {
                    if (this.renderState != null)
                    {
                        context.PushState(this.renderState);
                    }

                    context.SetPipelineState(pipeline);

                    Matrix worldTransform = transform;
                    layerContext.SetWorldMatrix(context, ref worldTransform);

                    // Alpha is scaled by the layer opacity on a copy, leaving the stored color
                    // unchanged; for example, alpha 0.8 at opacity 0.5 uploads 0.4.
                    Color4 color = this.color;
                    color.Alpha *= layerContext.Opacity;
                    context.WriteConstantBuffer<Color4>(this.colorBuffer, ref color);

                    Matrix texTransform = tt;

                    // TextureTiling.ApplyToMatrix is always applied to the copied texture
                    // transform here.
                    Core.Graphics.TextureTiling.ApplyToMatrix(ref texTransform);
                    
                    // The matrix is transposed before upload, matching HLSL's default column-major
                    // packing of the row-major SharpDX matrix.
                    texTransform.Transpose();
                    context.WriteConstantBuffer(this.ttBuffer, ref texTransform);

                    // Without a sampler, the device's LinearWrap preset fills sampler slot 0 of
                    // the table.
                    if (this.samplerState != null)
                    {
                        this.resourceTable.SetSampler(0, 0, this.samplerState.NativePointer);
                    }
                    else
                    {
                        this.resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap).NativePointer);
                    }

                    // A null texture view writes a zero pointer into the shader-resource slot,
                    // leaving slot 0 empty.
                    this.resourceTable.SetShaderResource(
                        0,
                        0,
                        textureReadView != null ? textureReadView.View.NativePointer : IntPtr.Zero);
                        
                    // The table is attached only after both slots are written, so it carries this
                    // draw's sampler and texture.
                    context.ResourceBindings.AttachTable(
                        ref resourceTable
                        );

                    this.geometry.Draw(context);

                    if (this.renderState != null)
                    {
                        context.PopState();
                    }

                    // The table is detached after drawing so its bindings do not stay on the
                    // context.
                    context.ResourceBindings.DetachTable(ref this.resourceTable);
                }
            }
        }

        #region Disposing
        public void Dispose()
        {
            // Releases the shader collection and disposes the table before the constant buffers it
            // points to.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref this.resourceTable);
            Core.Utilities.SafeDispose(ref this.colorBuffer);
            Core.Utilities.SafeDispose(ref this.ttBuffer);
        }
        #endregion

        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;

        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private DynamicConstantBuffer ttBuffer;
        private TexturedShaders shaders;
        private ResourceBindingTable resourceTable;
        
        private RenderState renderState;
        private Geometry geometry;
        private SamplerState samplerState;
        private Matrix transform;
        private Matrix tt;
        private Texture2dReadView textureReadView;
        private Color4 color;
        private bool enabled;
    }
}
