/*
 * Converts a HapQ texture, with an optional separate alpha texture, into an R8G8B8A8 render
 * target. It does this by queueing a render command on the device's command encoder. The render
 * target is created on first use and recreated whenever the input size changes. ApplyRGB returns
 * the target's read view at once, but the draw only happens when the encoder runs the queued
 * command. That command reads the renderTarget field at run time, not at the moment it was queued.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides HapQ to RGB(A) converter.
    /// </summary>
    public class HapQToRGBConverter: IDisposable
    {
        #region Private Fields



        private Direct3D11GraphicsDevice graphicsDevice;
        private HapConverterShaders shaders;


        /// <summary>
        /// Null until the first non-null input and after Dispose; otherwise it always has the size
        /// of the last RGB input.
        /// </summary>
        private RenderTargetWithReadView renderTarget;


        #endregion Private Fields

        #region Public Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="HapQToRGBConverter"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public HapQToRGBConverter(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new HapConverterShaders(this.graphicsDevice));
        }



        #endregion Public Constructors



        #region Public Methods

        /// <summary>
        /// Converts the HapQ input to RGB(A).
        /// </summary>
        public Texture2dReadView ApplyRGB(Texture2dReadView inputRGB, Texture2dReadView inputAlpha)
        {
            // A null RGB input returns null and queues nothing.
            if (inputRGB == null)
            {
                return null;
            }

            
            // For example, a 1920x1080 target receiving a 1280x720 input is disposed here and
            // rebuilt at 1280x720 below.
            if (renderTarget != null && inputRGB.Size != renderTarget.RenderView.Size)
            {
                Utilities.SafeDispose(ref renderTarget);
            }

            if (renderTarget == null)
            {
                // FromRenderTarget builds the wrapper from dst, and the using block then disposes
                // dst itself.
                using (var dst = graphicsDevice.ResourceFactory.CreateRenderTarget(inputRGB.Size, Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One))
                {
                    renderTarget = RenderTargetWithReadView.FromRenderTarget(dst, false);
                }
            }

            var enc = graphicsDevice.CommandEncoder;

            // The delegate captures both inputs, so they must stay valid until the encoder has run
            // it.
            enc.EnqueueRenderCommandDelegate("HapQ to RGB", (GraphicsContext) =>
            {
                // With an alpha input, the RGBS state is used and the alpha is bound at pixel slot
                // 1; otherwise the RGB state is used and slot 1 is left as it was.
                if (inputAlpha != null)
                {
                    GraphicsContext.SetPipelineState(shaders.GetPipelineState_RGBS());
                    GraphicsContext.ResourceBindings.AttachTextureReadView(inputAlpha, 1, ResourceBindingStageFlags.Pixel);
                }
                else
                {
                    GraphicsContext.SetPipelineState(shaders.GetPipelineState_RGB());
                }

                // No input layout is bound, so DrawPoints below issues three vertices with no
                // vertex buffer: one triangle.
                GraphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

                // Pushed here and popped after the draw, so the caller's frame buffer comes back
                // when the command ends.
                GraphicsContext.PushFrameBuffer(renderTarget.FrameBuffer);

                GraphicsContext.ResourceBindings.AttachTextureReadView(inputRGB, 0, ResourceBindingStageFlags.Pixel);
                // A point-clamp sampler is used, so the source is read without filtering.
                GraphicsContext.ResourceBindings.AttachSampler(
                        graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 
                        0, 
                        ResourceBindingStageFlags.Pixel);

                GraphicsContext.DrawPoints(3, 0);

                GraphicsContext.PopFrameBuffer();


                // Both slots are detached even when slot 1 was never bound, so views from this
                // draw do not stay attached to the pixel stage.
                GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                GraphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
            });

            // Returned before the queued draw has run; its contents are filled once the encoder
            // runs the command.
            return renderTarget.ReadView;
        }






        #endregion Public Methods

        public void Dispose()
        {
            // SafeDispose also clears the field, so a later ApplyRGB would create a new target.
            Utilities.SafeDispose(ref renderTarget);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
