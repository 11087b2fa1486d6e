/*
 * Manages a Flex host-memory buffer of elementCount elements of stride bytes each. Access goes
 * through NvFlexMap, which waits for the buffer, and NvFlexUnmap. Every Map or MapPtr must be
 * followed by one unmap before the buffer is mapped again or given to the solver. The WriteData
 * and ReadData helpers do that pairing themselves. The static factories take the stride from the
 * element type's size, and Dispose frees the native buffer once.
 */
using System;
using SharpDX;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    using Interop;

    public class FlexHostBuffer : IFlexBuffer
    {
        int elementCount;
        int stride;
        IntPtr nativePointer;

        public int ElementCount { get { return this.elementCount; } }
        public int Stride { get { return this.stride; } }
        public IntPtr NativePointer { get { return this.nativePointer; } }

        public FlexHostBuffer(FlexLibrary library, int elementCount, int stride)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            // Zero passes both checks; only negative values are rejected.
            if (elementCount < 0)
                throw new ArgumentOutOfRangeException("elementCount", "Must be greater than 0");
            if (stride < 0)
                throw new ArgumentOutOfRangeException("stride", "Must be greater than 0");

            this.elementCount = elementCount;
            this.stride = stride;
            // The count and stride are stored so Map can size its stream as elementCount times
            // stride bytes.
            this.nativePointer = FlexImports.NvFlexAllocBuffer(library.LibraryPointer, elementCount, stride, BufferType.Host);
        }

        public void WriteData<T>(T[] data, int elementCount) where T : struct
        {
            var buf = this.Map();
            // Copies elements 0 to elementCount - 1 of data to the start of the buffer.
            buf.WriteRange(data, 0, elementCount);
            this.Unmap();
        }

        public void WriteData<T>(T[] data) where T : struct
        {
            var buf = this.Map();
            // Writes the whole array. The stream is sized to the buffer, so data must fit in
            // elementCount times stride bytes.
            buf.WriteRange(data);
            this.Unmap();
        }

        public void ReadData<T>(T[] data) where T : struct
        {
            var buf = this.Map();
            buf.ReadRange(data, 0, data.Length);
            // Calls the native unmap directly, which is what Unmap does.
            FlexImports.NvFlexUnmap(this.nativePointer);
        }

        public void ReadData<T>(T[] data, int count) where T : struct
        {
            var buf = this.Map();
            buf.ReadRange(data, 0, count);
            FlexImports.NvFlexUnmap(this.nativePointer);
        }

        public T[] ReadData<T>() where T : struct
        {
            // Sized to the buffer's full element count; with a Vector4 buffer of 10 elements this
            // reads 160 bytes.
            var data = new T[this.elementCount];
            this.ReadData<T>(data);
            return data;
        }

        public IntPtr MapPtr()
        {
            // Returns the raw mapped pointer; the caller must call Unmap when done.
            var ptr = FlexImports.NvFlexMap(nativePointer, FlexMapFlags.Wait);
            return ptr;
        }

        public SharpDX.DataStream Map()
        {
            // The stream covers the whole buffer and allows both reading and writing. It starts at
            // offset 0, so writes fill elements in order.
            return new SharpDX.DataStream(FlexImports.NvFlexMap(nativePointer, FlexMapFlags.Wait), elementCount * stride, true, true);
        }

        public void Unmap()
        {
            FlexImports.NvFlexUnmap(this.nativePointer);
        }

        public static FlexHostBuffer Create<T>(FlexLibrary library, int elementCount) where T : struct
        {
            // The stride is the managed size of T; for Vector4 that is 16 bytes.
            return new FlexHostBuffer(library, elementCount, Utilities.SizeOf<T>());
        }

        public static FlexHostBuffer CreateWithInitialData<T>(FlexLibrary library, T[] data) where T : struct
        {
            return FlexHostBuffer.CreateWithInitialData(library, data, data.Length);
        }

        /// <summary>
        /// Only the first elementCount items of data are copied, and the buffer is sized to that
        /// count.
        /// </summary>
        public static FlexHostBuffer CreateWithInitialData<T>(FlexLibrary library, T[] data, int elementCount) where T : struct
        {
            var buffer = new FlexHostBuffer(library, elementCount, Utilities.SizeOf<T>());
            buffer.WriteData(data, elementCount);
            return buffer;
        }

        public void Dispose()
        {
            // Zeroing the pointer makes a second Dispose skip the native free.
            if (this.nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexFreeBuffer(this.nativePointer);
                this.nativePointer = IntPtr.Zero;
            }
        }
    }
}
