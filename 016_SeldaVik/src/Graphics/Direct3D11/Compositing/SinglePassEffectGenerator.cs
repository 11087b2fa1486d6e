/*
 * Draws three vertices, with no vertex layout, into a single-mip render target that this object
 * owns, and returns a read view of that target. Apply creates the target on first use and
 * re-creates it whenever the requested size or format changes. It then pushes the frame buffer and
 * the Solid2d state, binds the read view to pixel slot 0, draws, and unbinds and pops again. Clear
 * writes to the same render view, so Apply must have run first.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class SinglePassEffectGenerator : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Texture2dRenderView renderView = null;
        Texture2dReadView readView = null;
        FrameBufferView frameBuffer;
        RenderState renderState;

        public SinglePassEffectGenerator(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The state is looked up once here and reused on every Apply.
            renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
        }

        public void Clear(Color4 color)
        {
            graphicsDevice.GraphicsContext.ClearRenderTarget(renderView, ref color);
        }

        public Texture2dReadView ReadView { get { return readView; } }
        
        public Texture2dReadView Apply(Size2 outputSize, Format outputFormat = Format.R8G8B8A8_UNorm)
        {
            if (renderView != null)
            {
                // For example, a 1920x1080 target followed by a call asking for 1280x720 disposes
                // both views and sets them to null, so the block below builds a new target.
                if (outputSize != renderView.Size ||
                    outputFormat != renderView.View.Description.Format)
                {
                    renderView.Dispose();
                    readView.Dispose();
                    readView = null;
                    renderView = null;
                }
            }

            if (renderView == null)
            {
                using 
                    (var renderTarget = RenderTarget2d.SingleMip(graphicsDevice, outputSize, outputFormat, false))
                {
                    readView = renderTarget.AcquireReadView();
                    renderView = renderTarget.AcquireRenderView();
                    frameBuffer = new FrameBufferView(renderView);
                }
            }
            
            var context = graphicsDevice.GraphicsContext;
            // No vertex buffer is bound, so DrawPoints(3, 0) below makes exactly one triangle-list
            // primitive.
            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            context.PushFrameBuffer(frameBuffer);
            context.PushState(renderState);

            context.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3, 0);
            // Detaching afterwards stops slot 0 from keeping the view bound for later draws.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            context.PopFrameBuffer();
            context.PopState();            
            return readView;
        }

        public void Dispose()
        {
            // The null checks and resets make repeated Dispose calls harmless.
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
