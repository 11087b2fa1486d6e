/*
 * Holds a four-byte writeable raw buffer and one read view of it for the node's whole lifetime.
 * Each Apply call queues a render command that copies a structured buffer's counter into that
 * buffer, and then returns the same read view. Consumers see the copied count once the queued
 * command has run. Dispose releases both the buffer and its view.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CopyBuffers : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private WriteableRawBuffer rawBuffer;
        private RawBufferReadView readView;

        public CopyBuffers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            // Four bytes is room for a single 32-bit value. The binding allows shader-view reads
            // and unordered-view writes.
            rawBuffer = this.graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(4, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView), null);
            readView = rawBuffer.AcquireReadView();
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.copystructurecount", "CopyStructureCount", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RawBufferReadView Apply(StructuredBufferCounterSource counterSource)
        {
            // A null source queues no command, and the returned view still shows whatever the
            // buffer last held.
            if (counterSource != null)
            {
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Copy structure Count", ctx =>
                {
                    // The copy runs later on the render context, not during Apply. It writes at
                    // byte offset 0 of the shared buffer.
                    counterSource.CopyTo(ctx, rawBuffer, 0);
                });
            }
            return readView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref rawBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
        }
    }
}
