/*
 * Copies a texture into an owned render target with a full-screen-triangle blit, then builds that
 * target's mip chain. Apply does this at once on the device's graphics context. SetProperties
 * followed by Process splits the work so that Process can run later as a queued command. Both
 * paths rely on SetProperties to keep the target at the output size, recreating it only when the
 * size changes. Result and Apply both return the target's shader view.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class MipRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private MipTargetResource mipTargetResource;

        /// <summary>
        /// Wraps the current target's render view and is replaced whenever the target is.
        /// </summary>
        private FrameBufferView frameBuffer;
        private PipelineState pipelineState;
        private BlitShaders blitShaders;

        /// <summary>
        /// Input saved by SetProperties for Process, which takes no input of its own.
        /// </summary>
        private Texture2dReadView readView;

        /// <summary>
        /// Valid only after SetProperties or Apply has created the target; before then,
        /// mipTargetResource is null.
        /// </summary>
        public Texture2dReadView Result => this.mipTargetResource.ShaderView; 

        public MipRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Create shader collection.
            this.blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() =>
            {
                return new BlitShaders(this.graphicsDevice);
            });
            // Fetched once; the blit shaders stay held until Dispose.
            this.pipelineState = blitShaders.BlitTexture();
        }

        public void SetProperties(Texture2dReadView input, Size2? outputSize = null)
        {
            this.readView = input;
            // Reads input.Size when no size is given. For example, a 1280×720 input with no
            // requested size gives a 1280×720 target.
            outputSize ??= input.Size;

            if (this.mipTargetResource != null)
            { 
                // With the same size, the existing target is kept, so repeated calls at one size
                // allocate nothing.
                if (outputSize != this.mipTargetResource.Size)
                {
                    this.mipTargetResource.Dispose();
                    this.mipTargetResource = null;
                }
            }

            if (this.mipTargetResource == null)
            {
                this.mipTargetResource = new MipTargetResource(graphicsDevice, outputSize.Value);
                this.frameBuffer = new FrameBufferView(this.mipTargetResource.RenderView);
            }
        }

        /// <summary>
        /// Uses the input and target from the last SetProperties, so that call must come first.
        /// </summary>
        public void Process(Direct3D11GraphicsContext graphicsContext)
        { 
            graphicsContext.SetPipelineState(this.pipelineState);
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.PushFrameBuffer(this.frameBuffer);
            graphicsContext.PushState(this.graphicsDevice.RenderStates.Default);

            // Slot 0 holds the input only for the draw and is detached right after it.
            graphicsContext.ResourceBindings.AttachTextureReadView(this.readView, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            // Three vertices with a null input layout and no vertex buffer form the full-screen
            // triangle.
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            // The frame buffer is popped first, so the target is no longer the render output when
            // its mip levels are generated.
            graphicsContext.PopFrameBuffer();
            graphicsContext.BuildMipChain(this.mipTargetResource.ShaderView);
            graphicsContext.PopState();
        }

        /// <summary>
        /// Same steps as Process, but run immediately with the input passed in. A null input
        /// returns null and does no work.
        /// </summary>
        public Texture2dReadView Apply(Texture2dReadView input, Size2? outputSize = null)
        {
            // Only Render if input is valid.
            if (input == null)
            { 
                return null;
            }

            this.SetProperties(input, outputSize);

            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext; 
            graphicsContext.SetPipelineState(this.pipelineState);
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.PushFrameBuffer(this.frameBuffer);
            graphicsContext.PushState(this.graphicsDevice.RenderStates.Default);

            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            graphicsContext.PopFrameBuffer();
            graphicsContext.BuildMipChain(this.mipTargetResource.ShaderView);
            graphicsContext.PopState();

            return this.mipTargetResource.ShaderView;
        }

        public void Dispose()
        {
            // Releases the blit shaders and then disposes the target. The frame buffer view is not
            // disposed.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blitShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.mipTargetResource);
        }
    }
}
