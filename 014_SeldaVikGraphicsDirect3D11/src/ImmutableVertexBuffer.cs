namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// A GPU immutable vertex buffer wrapper.
    /// The buffer can be written once at creation and the resource cannot be modified later.
    /// </summary>
    public sealed class ImmutableVertexBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        private RawBufferReadView view;
        private int vertexSize;
        private int vertexCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImmutableVertexBuffer"/> class.
        /// </summary>
        public ImmutableVertexBuffer(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, IntPtr initialData, int vertexSize, int vertexCount, bool allowRawViewAccess = false)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (vertexSize <= 0)
            {
                // The parameter name reported is elementSize, while the argument is vertexSize.
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            }

            if (vertexCount <= 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");
            }

            // Immutable usage requires the data at creation, so a zero pointer is rejected.
            if (initialData == IntPtr.Zero)
            {
                throw new ArgumentException("initialData", "Data must be provided for immutable resources");
            }

            this.resourceTracker = resourceTracker;

            var description = new BufferDescription()
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = ResourceUsage.Immutable
            };

            // A raw view needs both the ShaderResource binding and the raw views option on the
            // buffer.
            if (allowRawViewAccess)
            {
                description.BindFlags |= BindFlags.ShaderResource;
                description.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
            }

            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;
            // The data is copied during creation, so initialData is only needed until this call
            // returns.
            this.buffer = new SharpDX.Direct3D11.Buffer(device, initialData, description);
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
        public static implicit operator SharpDX.Direct3D11.Buffer(ImmutableVertexBuffer vertexBuffer)
        {
            return vertexBuffer.buffer;
        }

        /// <summary>
        /// Perform an implicit conversion from this object to a read view
        /// used by the graphics device.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <returns>a read view based on this buffer.</returns>
        public static implicit operator VertexBufferReadView(ImmutableVertexBuffer vertexBuffer)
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
