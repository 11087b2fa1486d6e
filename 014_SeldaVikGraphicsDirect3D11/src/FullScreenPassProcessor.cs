/*
 * Owns an off-screen colour target that full-screen passes draw into while reading input textures.
 * SetInput creates or replaces the target, and Clear and Prepare need it to have run first.
 * Prepare pushes the target's frame buffer and render state and binds the inputs to pixel-stage
 * slots; End detaches those slots and pops both. The result is exposed through ReadView.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
namespace SeldaVik.Graphics.Direct3D11
{
    public class FullScreenPassProcessor : IDisposable
    {
        #region Variables
        private Direct3D11GraphicsDevice graphicsDevice;
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;
        private RenderState renderState;
        #endregion
        #region Getter
        public Texture2dReadView ReadView { get { return readView; } }
        #endregion
        public FullScreenPassProcessor(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The Solid2d state is fetched once here and pushed on every Prepare.
            renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
        }
        public void Clear(Direct3D11GraphicsContext graphicsContext, Color4 color)
        {
            graphicsContext.ClearRenderTarget(renderView, ref color);
        }
        /// <summary>
        /// Without an explicit size the target matches the input texture. Only a size change
        /// recreates it; a different format at the same size keeps the existing target.
        /// </summary>
        public void SetInput(Texture2dReadView inputView, Format outputFormat = Format.R8G8B8A8_UNorm, Size2? outputSize = null)
        {
            outputSize = outputSize ?? inputView.Size;
            if (renderView != null)
            {
                if (outputSize != renderView.Size)
                {
                    renderView.Dispose();
                    readView.Dispose();
                    readView = null;
                    renderView = null;
                }
            }
            if (renderView == null)
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(outputSize.Value, outputFormat, false, MsaaSampleCount.One, false))
                {
                    readView = renderTarget.AcquireReadView();
                    renderView = renderTarget.AcquireRenderView();
                    frameBuffer = new FrameBufferView(renderView);
                }
        }
        public void Prepare(Direct3D11GraphicsContext graphicsContext, params Texture2dReadView[] inputView)
        {
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.PushFrameBuffer(frameBuffer);
            graphicsContext.PushState(renderState);

            // Input i is bound to pixel slot i, so End must be given the same count to detach all
            // of them.
            for (int i = 0; i < inputView.Length; i++)
                graphicsContext.ResourceBindings.AttachTextureReadView(inputView[i], i, ResourceBindingStageFlags.Pixel);
        }
        public void End(Direct3D11GraphicsContext graphicsContext, int viewCount)
        {
            for (int i = 0; i < viewCount; i++)
                graphicsContext.ResourceBindings.DetachResourceReadView(i, ResourceBindingStageFlags.Pixel);

            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();
        }
        /// <summary>
        /// Each field is set to null after disposal, so a second call finds nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (readView != null)
            {
                readView.Dispose();
                readView = null;
            }
            if (renderView != null)
            {
                renderView.Dispose();
                renderView = null;
            }
        }
    }
}
