namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A structured buffer placed in the GPU memory that cannot be modified 
    /// once created
    /// </summary>
    public sealed class ImmutableStructuredBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;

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
        /// Initializes a new instance of the <see cref="ImmutableStructuredBuffer" /> class.
        /// </summary>
        /// <param name="device">The device used to create the internal buffer object</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="initialData">the initial data to write in the buffer, thus GPU-side access is allowed</param>
        /// <param name="elementSize">Size of the element.</param>
        /// <param name="elementCount">The element count.</param>
        /// <exception cref="System.ArgumentNullException">device is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementSize;must be greater than 0</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementCount;must be greater than 0</exception>
        /// <exception cref="System.ArgumentException">initialData;Data must be provided for immutable resources</exception>
        public ImmutableStructuredBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int elementSize, int elementCount)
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

            if (initialData == IntPtr.Zero)
            {
                throw new ArgumentException("initialData", "Data must be provided for immutable resources");
            }

            // Immutable usage requires the contents at creation, which is why initialData must be
            // non-zero and the resource can never be written again.
            var description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Immutable
            };

            // The tracker is not null-checked, so a null tracker fails at Register after the
            // native buffer exists.
            this.resourceTracker = resourceTracker;
            // The data is copied into the buffer during creation, so the memory behind initialData
            // is only needed until this call returns.
            this.buffer = new Buffer(device, initialData, description);
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Creates a new immutable buffer from supplied array
        /// GPU-side access is allowed
        /// </summary>
        /// <typeparam name="T">Type of the underlying structure</typeparam>
        /// <param name="device">the device use internally for creation</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="initial">the initial data to write in the buffer</param>
        /// <param name="elementCount">the number of element in the buffer</param>
        /// <returns>a new immutable structured buffer object</returns>
        /// <exception cref="System.ArgumentNullException">initial</exception>
        /// <exception cref="System.ArgumentException">elementCount;Must be less or equal than initial buffer length</exception>
        public static ImmutableStructuredBuffer CreateFromArray<T>(Device device, ResourceTracker resourceTracker, T[] initial, int elementCount) 
            where T : struct
        {
            if (initial == null)
            {
                throw new ArgumentNullException("initial");
            }

            // elementCount may be smaller than the array, so only its first elements are uploaded;
            // a count of zero or less is rejected by the constructor.
            if (elementCount > initial.Length)
            {
                throw new ArgumentException("elementCount", "Must be less or equal than initial buffer length");
            }

            // The stream pins the array only for the duration of creation; the returned buffer
            // does not depend on it afterwards.
            using (var stream = DataStream.Create(initial, true, true))
            {
                return new ImmutableStructuredBuffer(device, resourceTracker, stream.DataPointer, SharpDX.Utilities.SizeOf<T>(), elementCount);
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Unregistration comes before disposal so the tracker never holds a released buffer.
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Convert this instance to the internal Buffer object
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>the internal Buffer object</returns>
        public static implicit operator Buffer(ImmutableStructuredBuffer structuredBuffer)
        {
            // Returns null after Dispose, because SafeDispose clears the field.
            return structuredBuffer.buffer;
        }
    }
}
