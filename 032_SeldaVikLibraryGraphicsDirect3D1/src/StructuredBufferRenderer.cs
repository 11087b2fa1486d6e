/*
 * Renders layers into a writeable structured buffer instead of a texture. It returns a read view
 * of the buffer and, through an out parameter, a counter source built on the buffer's write view.
 * The buffer and its views are kept across calls and rebuilt only when element count, element size
 * or write option change. Each call queues an attach command, then the layers' commands, then a
 * detach command, so the layers run with the write view bound to compute slot 0. One layer context
 * is created in the constructor and used by every call.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class StructuredBufferRenderer:IDisposable
    {
        
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        Camera defaultCamera = new Camera();

        private WriteableStructuredBuffer structuredBuffer;
        private StructuredBufferWriteView writeView;
        private StructuredBufferReadView readView;
        /// <summary>
        /// Wraps the write view it was created with, so it is replaced whenever the buffer and
        /// views are recreated.
        /// </summary>
        private StructuredBufferCounterSource sourceView;

        public StructuredBufferRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
           
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);

        }

        [Operator()]
        [Metadata("flt.library.graphics.direct3d11.renderers.structuredbufferrenderer", "RenderStructuredBuffer", "Direct3D11",  SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Order(-1)]
        public StructuredBufferReadView Apply(
                 out StructuredBufferCounterSource source
                ,Spread<RenderLayerItem> renderLayers
                , int elementCount = 1024
                , int elementSize = 4
                , StructuredBufferWriteViewOption writeOption = StructuredBufferWriteViewOption.Counter
                , bool resetCounter = true
                , int counterValue = 0
            )
        {
            if (writeView != null)
            {
                // Any change in buffer shape or write option makes the existing views invalid, so
                // all three objects are released together. Views are released before the buffer
                // they come from.
                if (structuredBuffer.ElementCount != elementCount || structuredBuffer.ElementSize != elementSize || writeView.ViewOption != writeOption)
                {
                    Utilities.SafeDispose(ref writeView);
                    Utilities.SafeDispose(ref readView);
                    Utilities.SafeDispose(ref structuredBuffer);
                }
            }

            // This is true on the first call and after a mismatch above, so both paths end with a
            // buffer that matches the current inputs.
            if (writeView == null)
            {
                structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount, elementSize);
                writeView = structuredBuffer.AcquireWriteView(writeOption);
                readView = structuredBuffer.AcquireReadView();
                this.sourceView = new StructuredBufferCounterSource(writeView);
            }


            // The write view is set on the context right away, outside the queued commands, so the
            // layers rendered below can see it while building their own commands.
            layerContext.StructuredBufferWriteView = this.writeView;

            // With resetCounter true and counterValue 0, cnt is 0 and the counter starts from
            // zero. With resetCounter false, cnt is -1, which is the Direct3D 11 initial-count
            // value for keeping the current counter.
            var cnt = (resetCounter == true) ? counterValue : -1;

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render Structured Buffer - Attach "
                , ctx =>
                {
                    layerContext.AttachBuffers(ctx);
                    // The buffer is presented to the layers as a one-row frame of elementCount by
                    // 1, for example 1024 x 1 with the defaults.
                    layerContext.SetFrameBufferSize(ctx, new SharpDX.Size2(elementCount, 1));
                    ctx.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0, cnt);
                }

            );

            // The layers' commands are queued between the attach and detach commands, so they run
            // while the buffer is bound.
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render Structured Buffer - Detach"
                , ctx =>
                {
                    // This unbinds slot 0, pairing with the attach in the first command.
                    ctx.ResourceBindings.DetachWriteViewCompute(0);
                }
            );

            source = this.sourceView;
            return readView;
        }

        public void Dispose()
        {
            // The shared context is released first, then the views, and the buffer last.
            Utilities.SafeDispose(ref layerContext);

            Utilities.SafeDispose(ref writeView);
            Utilities.SafeDispose(ref readView);

            Utilities.SafeDispose(ref structuredBuffer);
        }
    }


}
