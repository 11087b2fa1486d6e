/*
 * Creates an immutable constant buffer whose contents are fixed at creation from caller memory, so
 * it requires initial data and offers no write method. The generic Create writes a struct into a
 * temporary DataStream and passes that stream's pointer to the constructor. Registration with the
 * ResourceTracker happens on construction and is undone on Dispose.
 */
using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class ImmutableConstantBuffer : IDisposable
    {
        private ResourceTracker resourceTracker;

        private Buffer buffer;

        public int Size => buffer.Description.SizeInBytes;

        public IntPtr NativePointer => buffer.NativePointer;

        public ImmutableConstantBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int size)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
            }

            // Immutable resources cannot be updated later, so creating one without data is
            // rejected.
            if (initialData == IntPtr.Zero)
            {
                throw new ArgumentException("Immutable buffer must be provided with initial data");
            }

            BufferDescription desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Immutable);

            buffer = new Buffer(device, initialData, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(buffer);
        }

        public static ImmutableConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker, T initialData)
            where T : struct
        {
            return Create(device, resourceTracker, ref initialData);
        }

        public static ImmutableConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker,
            ref T initialData) where T : struct
        {
            // The temporary stream lives only until Create returns, and by then the constructor
            // has already built the buffer from its memory.
            using (DataStream data = new DataStream(SharpDX.Utilities.SizeOf<T>(), true, true))
            {
                data.Write(initialData);
                // Resetting Position leaves DataPointer at the start of the stream, where the
                // struct was written.
                data.Position = 0;
                return new ImmutableConstantBuffer(device, resourceTracker, data.DataPointer, SharpDX.Utilities.SizeOf<T>());
            }
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(buffer);
            Utilities.SafeDispose(ref buffer);
        }

        public static implicit operator Buffer(ImmutableConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }
}
