namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A GPU-writable vertex buffer wrapper.
    /// </summary>
    public sealed class WritableVertexBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        private RawBufferReadView view;
        private int vertexSize;
        private int vertexCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="WritableVertexBuffer"/> class.
        /// </summary>
        /// <param name="device">device</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        /// <param name="vertexSize">Size of the vertex.</param>
        /// <param name="vertexCount">The vertex count.</param>
        /// <param name="allowRawViewAccess">if set to <c>true</c> [allow raw view access].</param>
        /// <exception cref="System.ArgumentNullException">device is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementSize;must be greater than 0</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementCount;must be greater than 0</exception>
        public WritableVertexBuffer(Device device, ResourceTracker resourceTracker, int vertexSize, int vertexCount, bool allowRawViewAccess = false)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (vertexSize <= 0)
            {
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            }

            if (vertexCount <= 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");
            }

            // Default usage with no CPU access means only the GPU or copies can fill this buffer.
            var description = new BufferDescription()
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = ResourceUsage.Default
            };

            // A raw view needs both the ShaderResource binding and the raw views option on the
            // buffer.
            if (allowRawViewAccess)
            {
                description.BindFlags |= BindFlags.ShaderResource;
                description.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
            }

            this.resourceTracker = resourceTracker;
            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;
            // No initial data is given, so the contents start undefined until the GPU writes them.
            this.buffer = new Buffer(device, null, description);
            this.resourceTracker.Register(this.buffer);

            // The raw view can only be made after the buffer exists with the added flags.
            if (allowRawViewAccess)
            {
                this.view = new RawBufferReadView(this.buffer, this.resourceTracker);
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The buffer is unregistered first, then the raw view is released before the buffer it
            // was made on.
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs an implicit conversion from this object to the internal SharpDX buffer.
        /// </summary>
        /// <param name="vertexBuffer">The buffer to convert.</param>
        /// <returns>the used to create this instance;</returns>
        public static implicit operator Buffer(WritableVertexBuffer vertexBuffer)
        {
            return vertexBuffer.buffer;
        }

        /// <summary>
        /// Perform an implicit conversion from this object to a read view 
        /// used by the graphics device.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <returns>a read view based on this buffer</returns>
        public static implicit operator VertexBufferReadView(WritableVertexBuffer vertexBuffer)
        {
            // Each conversion builds a new view over all vertices; ShaderReadView is null when raw
            // access was not allowed.
            var view = new VertexBufferReadView
            {
                Buffer = vertexBuffer.buffer,
                FirstVertexLocation = 0,
                VertexCountView = new VertexCounterView
                {
                    IsInGpuBuffer = false,
                    VertexCount = vertexBuffer.vertexCount
                },
                VertexSize = vertexBuffer.vertexSize,
                ShaderReadView = vertexBuffer.view
            };

            return view;
        }
    }
}
