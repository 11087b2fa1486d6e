/*
 * Draws an input texture through the blit color-multiply pipeline with a scalar amount, as a
 * two-step pass driven by the caller. Prepare records the amount, sizes the holder's output to the
 * input with the default 2D render state, and binds the input texture into a resource table.
 * Apply, given a graphics context, sets the pipeline, uploads the settings, attaches the table,
 * draws and detaches. Prepare must run before Apply, since Apply only uses what Prepare stored.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class IIREffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer constantBuffer;
        private SinglePassEffectHolder effectHolder;
        private BlitShaders blitShaders;
        private PipelineState pipelineState;
        private RenderState renderState;
        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Color sent to the constant buffer, rebuilt on every Prepare.
        /// </summary>
        private Color4 settings;

        public Texture2dReadView ReadView => effectHolder.ReadView;

        public IIREffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();


            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);


            blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new BlitShaders(this.graphicsDevice);
            });


            pipelineState = blitShaders.Blit_Color_Multiply();

            renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default2d);

            // The sampler and constant buffer are static entries fixed at build time, so only the
            // texture in slot 0 changes per Prepare.
            resourceTable = new ResourceBindingTableBuilder()
                        .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                        .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                        .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                        .Build();
        }

        public void Prepare(Texture2dReadView input, float amount)
        {
            // RGB stays at 1 and only alpha carries the amount, e.g. amount 0.25 gives (1, 1, 1,
            // 0.25).
            settings = new Color4(1f, 1f, 1f, amount);

            effectHolder.SetProperties(input.Size, renderState);

            // input must be non-null, since its Size and View are read directly.
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {

            graphicsContext.SetPipelineState(pipelineState);

            graphicsContext.WriteConstantBuffer(constantBuffer, ref settings);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            // Detaching after the draw keeps this table's texture and buffer from staying bound on
            // the context for later passes.
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }
        public void Dispose()
        {
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
        }
    }
}
