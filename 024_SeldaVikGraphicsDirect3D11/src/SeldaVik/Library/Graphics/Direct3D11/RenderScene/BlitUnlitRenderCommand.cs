/*
 * Copies an input texture to the current frame buffer by drawing one triangle with the blit
 * pipeline, linear clamp sampling and a render state given at construction. The constructor builds
 * the binding table and fixes the sampler; SetResources must supply the input texture before
 * Execute runs.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene
{
    public sealed class BlitUnlitRenderCommand : IGraphicsCommand, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private PipelineState pipelineState;
        private ResourceBindingTable resourceTable;
        private RenderState renderState;

        private BlitShaders blitShaders;

        public BlitUnlitRenderCommand(Direct3D11GraphicsDevice graphicsDevice, RenderState renderState)
        {
            this.renderState = renderState;
            this.graphicsDevice = graphicsDevice;

            // One pixel shader resource at slot 0 for the input texture; the sampler entry at slot
            // 0 is declared with a count of one.
            var tableBuilder = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(slot: 0, count: 1, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(slot: 0, count: 1, ResourceBindingStageFlags.Pixel);

            resourceTable = tableBuilder.Build();

            blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new BlitShaders(this.graphicsDevice));
            pipelineState = blitShaders.BlitTexture();

            // The sampler is fixed for the life of the command, so only the texture entry changes
            // between uses.
            resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(Core.Graphics.SamplerStatePreset.LinearClamp).NativePointer);
        }

        public string Name => "Blit Unlit Pixels";

        public void SetResources(Texture2dReadView inputTexture)
        {
            // Only the view's native pointer is stored in the table, so the view must stay alive
            // until Execute has run.
            resourceTable.SetShaderResource(0, 0, inputTexture.View.NativePointer);
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            // The pushed state is popped after the table is detached, so the given render state
            // applies only to this draw.
            graphicsContext.PushState(renderState);
            graphicsContext.SetPipelineState(pipelineState);
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
            graphicsContext.PopState();
        }

        public void Dispose()
        {
            // The shader collection goes back to the factory that created it, and the binding
            // table is disposed separately.
            graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
            resourceTable.Dispose();
        }

    }
}
