namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX.Direct3D11;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A structured buffer that can almost exclusively be written by CPU
    /// </summary>
    public sealed class DynamicStructuredBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        private int elementCount;

        /// <summary>
        /// Gets the element count.
        /// </summary>
        /// <value>The element count.</value>
        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
        }

        /// <summary>
        /// Gets the native buffer pointer.
        /// </summary>
        /// <value>The native buffer pointer.</value>
        public IntPtr NativePointer
        {
            get
            {
                return this.buffer.NativePointer;
            }
        }

        /// <summary>
        /// Gets the resource tracker.
        /// </summary>
        /// <value>The resource tracker.</value>
        internal ResourceTracker ResourceTracker
        {
            get
            {
                return this.resourceTracker;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicStructuredBuffer" /> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="elementSize">Size of the element.</param>
        /// <param name="elementCount">The element count.</param>
        /// <exception cref="System.ArgumentNullException">device is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementSize;must be greater than 0</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementCount;must be greater than 0</exception>
        public DynamicStructuredBuffer(Device device, ResourceTracker resourceTracker, int elementSize, int elementCount)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (elementSize <= 0)
            {
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            }

            if (elementCount <= 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");
            }

            // Dynamic usage with CPU write access lets the CPU update the contents, while the GPU
            // can only read them through a shader resource view.
            var description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Dynamic
            };

            // The tracker is not null-checked, so a null tracker fails at Register after the
            // native buffer exists.
            this.resourceTracker = resourceTracker;
            this.elementCount = elementCount;
            this.buffer = new Buffer(device, description);
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Creates a new DynamicStructuredBuffer
        /// </summary>
        /// <typeparam name="T">Type of the underlying structure</typeparam>
        /// <param name="device">the device to assign to this buffer</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="elementCount">the number of elements of type T in this buffer</param>
        /// <returns>a new dynamic buffer</returns>
        public static DynamicStructuredBuffer Create<T>(Device device, ResourceTracker resourceTracker, int elementCount) where T : struct
        {
            return new DynamicStructuredBuffer(device, resourceTracker, SharpDX.Utilities.SizeOf<T>(), elementCount);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Unregistration comes before disposal so the tracker never holds a released buffer.
            this.resourceTracker.UnRegister(this.buffer);
            Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Convert this instance to the internal Buffer object
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>the internal Buffer object</returns>
        public static implicit operator Buffer(DynamicStructuredBuffer structuredBuffer)
        {
            // Returns null after Dispose, because SafeDispose clears the field.
            return structuredBuffer.buffer;
        }
    }
}
