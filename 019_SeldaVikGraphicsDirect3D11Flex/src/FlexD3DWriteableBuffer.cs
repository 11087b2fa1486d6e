/*
 * Pairs a writeable Direct3D structured buffer with a Flex registration of the same memory. The
 * constructor creates the buffer, takes a read view and a write view on it, and registers it with
 * the Flex library, so Flex and shaders share one resource. Dispose releases all four objects.
 */
using System;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexD3DWriteableBuffer : IDisposable
    {
        WriteableStructuredBuffer d3dBuffer;
        /// <summary>
        /// These fields are public as well as exposed through ReadView and WriteView, so outside
        /// code can replace them.
        /// </summary>
        public StructuredBufferReadView d3dReadView;
        public StructuredBufferWriteView d3dWriteView;
        FlexDirect3DBuffer flexBuffer;

        public StructuredBufferReadView ReadView { get { return this.d3dReadView; } }
        public StructuredBufferWriteView WriteView { get { return this.d3dWriteView; } }
        public FlexDirect3DBuffer FlexBuffer { get { return this.flexBuffer; } }
        /// <summary>
        /// Taken from the read view, which was created over the whole buffer in the constructor.
        /// </summary>
        public int ElementCount { get { return this.d3dReadView.ElementCount; } }

        public FlexD3DWriteableBuffer(FlexLibrary flexLibrary, Direct3D11GraphicsDevice graphicsDevice, int elementCount, int stride)
        {
            d3dBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount, stride);
            d3dReadView = d3dBuffer.AcquireReadView();
            d3dWriteView = d3dBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            // Registration uses the buffer's own element count and element size, so Flex sees the
            // same layout as the views.
            flexBuffer = FlexDirect3DBuffer.FromStructuredBuffer(flexLibrary, d3dBuffer);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref d3dBuffer);
            Utilities.SafeDispose(ref d3dReadView);
            Utilities.SafeDispose(ref d3dWriteView);
            Utilities.SafeDispose(ref flexBuffer);
        }
    }
}
