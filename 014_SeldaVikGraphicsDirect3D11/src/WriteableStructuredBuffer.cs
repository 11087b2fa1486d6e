namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX.Direct3D11;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A structured buffer that can be written (and read) by GPU
    /// </summary>
    public sealed class WriteableStructuredBuffer : IDisposable
    {
        private Buffer buffer;
        private int elementSize;
        private int elementCount;
        private ResourceTracker resourceTracker;

        /// <summary>
        /// Gets the size of the underlying element.
        /// </summary>
        /// <value>
        /// The size of the underlying element in bytes.
        /// </value>
        public int ElementSize
        {
            get
            {
                return this.elementSize;
            }
        }

        /// <summary>
        /// Gets the count of element in the buffer.
        /// </summary>
        /// <value>
        /// The count of element in the buffer.
        /// </value>
        public int ElementCount
        {
            get
            {
                return this.elementCount;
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
        /// Initializes a new instance of the <see cref="WriteableStructuredBuffer" /> class.
        /// </summary>
        /// <param name="device">The device to use to create the <see cref="SharpDX.Direct3D11.Buffer"/> buffer</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="elementSize">Size of the element.</param>
        /// <param name="elementCount">The element count.</param>
        /// <exception cref="System.ArgumentNullException">device is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementSize;must be greater than 0</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementCount;must be greater than 0</exception>
        public WriteableStructuredBuffer(Device device, ResourceTracker resourceTracker, int elementSize, int elementCount)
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

            // Both bindings are set so the buffer can be read through shader resource views and
            // written through unordered access views.
            var description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource | BindFlags.UnorderedAccess,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Default
            };

            // The tracker is not null-checked, so a null tracker fails at Register after the
            // native buffer exists.
            this.resourceTracker = resourceTracker;
            this.buffer = new Buffer(device, description);
            this.elementSize = elementSize;
            this.elementCount = elementCount;
            // Registration is the last step, so a failed creation never leaves an entry in the
            // tracker.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Unregistration comes before disposal; views acquired from this buffer are disposed
            // separately by their owners.
            this.resourceTracker.UnRegister(this.buffer);
            Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Convert this instance to the internal Buffer object
        /// </summary>
        /// <param name="structuredBuffer">The structured buffer.</param>
        /// <returns>the internal Buffer object</returns>
        public static implicit operator Buffer(WriteableStructuredBuffer structuredBuffer)
        {
            // Returns null after Dispose, because SafeDispose clears the field.
            return structuredBuffer.buffer;
        }
    }
}
