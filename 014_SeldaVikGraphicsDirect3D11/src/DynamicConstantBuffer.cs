/*
 * Two wrappers around a dynamic constant buffer. DynamicConstantBuffer owns the CPU-writable GPU
 * buffer plus a default bind slot and stage set. DynamicConstantBufferWithData<T> adds a CPU-side
 * copy of T and a dirty flag. Setting Data or calling SetData marks that copy dirty. Attach then
 * writes it through the graphics context if it is dirty, before attaching the buffer to the
 * requested slot and stages. The inner buffer is registered with the ResourceTracker when built
 * and unregistered when disposed.
 */
using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class DynamicConstantBuffer : IDisposable
    {
        private ResourceTracker resourceTracker;
        
        private Buffer buffer;

        /// <summary>
        /// Stored so the wrappers' AttachToDefaultSlot can use it; this class only exposes it.
        /// </summary>
        private int defaultBindSlot;

        private ResourceBindingStageFlags defaultBindStages;

        public DynamicConstantBuffer(Device device, ResourceTracker resourceTracker, int size, IntPtr initialData,
            int defaultBindSlot = 0, ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
            }

            BufferDescription desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Dynamic);

            // A non-zero pointer is wrapped as a DataStream of size bytes so it can fill the new
            // buffer. Here size is the caller's value, while the description holds the padded one.
            if (initialData != IntPtr.Zero)
            {
                DataStream buf = new DataStream(initialData, size, true, true);
                buffer = new Buffer(device, buf, desc);
            }
            else
            {
                buffer = new Buffer(device, desc);
            }

            this.defaultBindSlot = defaultBindSlot;
            this.defaultBindStages = defaultStages;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(buffer);
        }

        public int Size => buffer.Description.SizeInBytes;

        public int DefaultBindSlot => defaultBindSlot;

        public IntPtr NativePointer => buffer.NativePointer;

        public ResourceBindingStageFlags DefaultBindStages => defaultBindStages;

        public static DynamicConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker) where T : struct
        {
            return new DynamicConstantBuffer(device, resourceTracker, SharpDX.Utilities.SizeOf<T>(), IntPtr.Zero);
        }

        /// <summary>
        /// Lays out elementCount values of T back to back: a 12-byte T with 5 elements requests 60
        /// bytes, padded to 64.
        /// </summary>
        public static DynamicConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker, int elementCount)
            where T : struct
        {
            return new DynamicConstantBuffer(device, resourceTracker, SharpDX.Utilities.SizeOf<T>() * elementCount,
                IntPtr.Zero);
        }

        public static DynamicConstantBuffer Create(Device device, ResourceTracker resourceTracker, int size)
        {
            return new DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero);
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(buffer);
            Utilities.SafeDispose(ref buffer);
        }

        public static implicit operator Buffer(DynamicConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }

    /// <summary>
    /// Holds a T value on the CPU and uploads it at Attach time. The inner buffer is sized from T
    /// and owned by this object.
    /// </summary>
    public sealed class DynamicConstantBufferWithData<T> : IDisposable where T : struct
    {
        private DynamicConstantBuffer buffer;

        private T data;

        /// <summary>
        /// Set by the Data setter and by SetData; Attach reads it to decide whether to upload.
        /// </summary>
        private bool isDirty;

        public T Data
        {
            get => data;
            set
            {
                data = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Replaces the whole cached value, so the next upload sends all of T.
        /// </summary>
        public void SetData(ref T data)
        {
            this.data = data;
            isDirty = true;
        }

        public void SetData(T data)
        {
            SetData(ref data);
        }

        public bool IsDirty => isDirty;

        public DynamicConstantBufferWithData(Device device, ResourceTracker resourceTracker, int defaultBindSlot = 0,
            ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            buffer = new DynamicConstantBuffer(device, resourceTracker, SharpDX.Utilities.SizeOf<T>(), IntPtr.Zero,
                defaultBindSlot, defaultStages);
        }

        public int DefaultBindSlot => buffer.DefaultBindSlot;

        public ResourceBindingStageFlags DefaultBindStages => buffer.DefaultBindStages;

        /// <summary>
        /// Uses the slot and stages given at construction.
        /// </summary>
        public void AttachToDefaultSlot(Direct3D11GraphicsContext graphicsContext)
        {
            Attach(graphicsContext, buffer.DefaultBindSlot, buffer.DefaultBindStages);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext, int slot, ResourceBindingStageFlags stages)
        {
            // The upload comes before binding so the stages see the current value.
            if (isDirty)
            {
                graphicsContext.WriteConstantBuffer(buffer, ref data);
            }

            graphicsContext.ResourceBindings.AttachConstantBuffer(buffer, slot, stages);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref buffer);
        }
    }
}
