/*
 * Registers an existing Direct3D 11 buffer with the Flex library and keeps the returned native
 * handle as an IFlexBuffer. Three factory methods build it from a structured buffer view, a
 * writeable structured buffer or a raw buffer with a given count and stride. Dispose unregisters
 * the handle, after which NativePointer is zero.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexDirect3DBuffer : IFlexBuffer
    {
        IntPtr nativePointer;

        public IntPtr NativePointer { get { return this.nativePointer; } }

        /// <summary>
        /// The Direct3D buffer is not owned here; disposing this object only ends its Flex
        /// registration.
        /// </summary>
        public FlexDirect3DBuffer(FlexLibrary library, SharpDX.Direct3D11.Buffer buffer, int elementCount, int stride)
        {
            if (library == null)
                throw new ArgumentNullException("library");

            this.nativePointer = FlexImports.NvFlexRegisterD3DBuffer(library.LibraryPointer, buffer.NativePointer, elementCount, stride);
        }

        public static FlexDirect3DBuffer FromStructuredBufferView(FlexLibrary library, StructuredBufferReadView view)
        {
            // Registers the view's parent buffer using the view's element count and stride.
            return new FlexDirect3DBuffer(library, view.ParentBuffer, view.ElementCount, view.Stride);
        }

        public static FlexDirect3DBuffer FromStructuredBuffer(FlexLibrary library, WriteableStructuredBuffer buffer)
        {
            // ElementSize is used as the stride.
            return new FlexDirect3DBuffer(library, (SharpDX.Direct3D11.Buffer)buffer, buffer.ElementCount, buffer.ElementSize);
        }

        public static FlexDirect3DBuffer FromRawBuffer(FlexLibrary library, SharpDX.Direct3D11.Buffer buffer, int elementCount, int stride)
        {
            return new FlexDirect3DBuffer(library, buffer, elementCount, stride);
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose skip the native unregister.
            if (this.nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexUnregisterD3DBuffer(this.nativePointer);
                this.nativePointer = IntPtr.Zero;
            }
        }
    }
}
