/*
 * Wraps a default-usage constant buffer that the CPU updates through UpdateSubresource instead of
 * mapping. The buffer is registered with the ResourceTracker on construction and unregistered on
 * Dispose. The implicit conversion hands the underlying Buffer to code that binds it.
 */
using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class DefaultConstantBuffer : IDisposable
    {
        private ResourceTracker resourceTracker;

        private Buffer buffer;

        /// <summary>
        /// Reports the padded size, so it can exceed the requested one: 20 requested gives 32.
        /// </summary>
        public int Size => buffer.Description.SizeInBytes;

        public IntPtr NativePointer => buffer.NativePointer;

        public DefaultConstantBuffer(Device device, ResourceTracker resourceTracker, int size)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
            }

            BufferDescription desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Default);

            buffer = new Buffer(device, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(buffer);
        }

        /// <summary>
        /// Sizes the buffer from the struct T, and the description builder pads that size to a
        /// multiple of 16.
        /// </summary>
        public static DefaultConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker) where T : struct
        {
            return new DefaultConstantBuffer(device, resourceTracker, SharpDX.Utilities.SizeOf<T>());
        }

        public void Write<T>(DeviceContext deviceContext, T data) where T : struct
        {
            Write(deviceContext, ref data);
        }

        /// <summary>
        /// UpdateSubresource copies the struct's bytes into the buffer on the given context.
        /// </summary>
        public void Write<T>(DeviceContext deviceContext, ref T data) where T : struct
        {
            deviceContext.UpdateSubresource(ref data, buffer);
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(buffer);
            Utilities.SafeDispose(ref buffer);
        }

        public static implicit operator Buffer(DefaultConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }
}
