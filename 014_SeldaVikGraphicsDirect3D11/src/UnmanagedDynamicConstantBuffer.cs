/*
 * Keeps a block of native memory that shadows a dynamic constant buffer, so callers can write
 * values at byte offsets and upload the whole block later. Write copies into the block and marks
 * it dirty. Flush, which Attach also calls, uploads buffer.Size bytes through the graphics context
 * and clears the flag. Attach then binds the buffer to the given or default slot and stages.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class UnmanagedDynamicConstantBuffer : IDisposable
    {
        private SeldaVik.Graphics.Direct3D11.DynamicConstantBuffer buffer;

        private IntPtr data;

        private bool isDirty;

        public bool IsDirty => isDirty;

        /// <summary>
        /// location is a byte offset, and the caller keeps location plus the size of T within
        /// buffer.Size. For example, a 16-byte value at location 48 fits a 64-byte buffer.
        /// </summary>
        public void Write<T>(int location, ref T data) where T : struct
        {
            SharpDX.Utilities.Write((IntPtr)this.data + location, ref data);
            isDirty = true;
        }

        public UnmanagedDynamicConstantBuffer(Device device, ResourceTracker resourceTracker, int size,
            int defaultBindSlot = 0,
            ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Native memory of the padded buffer.Size, since Flush uploads that many bytes.
            buffer = new SeldaVik.Graphics.Direct3D11.DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero,
                defaultBindSlot, defaultStages);

            data = SharpDX.Utilities.AllocateMemory(buffer.Size);
        }

        public int DefaultBindSlot => buffer.DefaultBindSlot;

        public ResourceBindingStageFlags DefaultBindStages => buffer.DefaultBindStages;

        /// <summary>
        /// Uploads only when dirty, so repeated Attach calls with no writes in between send
        /// nothing.
        /// </summary>
        public unsafe void Flush(Direct3D11GraphicsContext graphicsContext)
        {
            if (isDirty)
            {
                graphicsContext.WriteConstantBufferIntPtr(buffer, data.ToPointer(), buffer.Size);
                isDirty = false;
            }
        }

        public void AttachToDefaultSlot(Direct3D11GraphicsContext graphicsContext)
        {
            Attach(graphicsContext, buffer.DefaultBindSlot, buffer.DefaultBindStages);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext, int slot, ResourceBindingStageFlags stages)
        {
            Flush(graphicsContext);

            graphicsContext.ResourceBindings.AttachConstantBuffer(buffer, slot, stages);
        }

        public IntPtr NativePointer => buffer.NativePointer;

        /// <summary>
        /// Frees the native block once and zeroes the pointer, so a second Dispose skips the free.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref buffer);
            if (data != IntPtr.Zero)
            {
                SharpDX.Utilities.FreeMemory(data);
                data = IntPtr.Zero;
            }
        }

        public static implicit operator Buffer(UnmanagedDynamicConstantBuffer constantBuffer)
        {
            return (Buffer)constantBuffer.buffer;
        }
    }
}
