/*
 * Renders a list of layers into a GPU raw buffer through an unordered-access write view and
 * returns a read view of that buffer. Apply keeps one buffer and its two views across calls and
 * recreates them when the requested size changes. It then enqueues an attach command, the layers'
 * commands and a detach command on the device's command encoder, in that order. The layer context
 * it owns carries the write view to the layers and is disposed along with the buffer.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using System;
    using Utilities = SeldaVik.Core.Utilities;

    [ServiceImporter]
    public class RawBufferRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Created once per renderer and reused by every Apply.
        /// </summary>
        private RenderLayerContext layerContext;

        private WriteableRawBuffer rawBuffer;
        private RawBufferWriteView writeView;
        private RawBufferReadView readView;

        private Camera defaultCamera = new Camera();

        public RawBufferRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.rawbufferrenderer", "RenderRawBuffer", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RawBufferReadView Apply(Spread<RenderLayerItem> renderLayers, int size = 1024)
        {
            // When the size changes, for example from 1024 to 2048, the views are disposed before
            // the buffer they came from, and the block below recreates all three.
            if ((writeView != null) && (rawBuffer.Size != size))
            {
                Utilities.SafeDispose(ref writeView);
                Utilities.SafeDispose(ref readView);
                Utilities.SafeDispose(ref rawBuffer);
            }

            if (writeView == null)
            {
                // Readable as a shader view and writable as an unordered view.
                rawBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(size, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView), null);
                writeView = rawBuffer.AcquireWriteView();
                readView = rawBuffer.AcquireReadView();
            }

            // Set before the layers render, so they reach the write view through the context.
            this.layerContext.RawBufferWriteView = writeView;

            // Runs when the encoder executes, ahead of the layers' commands: sets the frame buffer
            // size to size by 1 and binds the write view to compute slot 0.
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Raw Buffer - Attach ", delegate (Direct3D11GraphicsContext ctx)
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(size, 1));
                ctx.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0);
            });

            // do render:
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            // Enqueued after the layers, so the compute slot is cleared only after they have run.
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Raw Buffer - Detach", delegate (Direct3D11GraphicsContext ctx)
            {
                ctx.ResourceBindings.DetachWriteViewCompute(0);
            });

            // The same read view is returned on every call until the size changes.
            return readView;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.writeView);
            Utilities.SafeDispose(ref this.readView);
            Utilities.SafeDispose(ref this.rawBuffer);
            // The layer context is created in the constructor and disposed together with the
            // buffer resources.
            Utilities.SafeDispose(ref this.layerContext);
        }
    }
}
