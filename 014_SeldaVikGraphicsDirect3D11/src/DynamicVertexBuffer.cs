namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core;
    using SharpDX;
    using System;

    /// <summary>
    /// A SharpDX-based wrapper for a vertex buffer
    /// </summary>
    public sealed class DynamicVertexBuffer : IDisposable
    {
        /// <summary>
        /// DirectX buffer object
        /// </summary>
        private SharpDX.Direct3D11.Buffer buffer;

        /// <summary>
        /// The vertex count in the buffer
        /// </summary>
        private int vertexCount;

        /// <summary>
        /// The vertex size in bytes
        /// </summary>
        private int vertexSize;

        /// <summary>
        /// Gets the element count.
        /// </summary>
        /// <value>The element count.</value>
        public int ElementCount
        {
            get
            {
                return this.vertexCount;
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
        /// Initializes a new instance of the <see cref="DynamicVertexBuffer" /> class.
        /// </summary>
        /// <param name="vertexSize">The size of the vertex, in bytes</param>
        /// <param name="vertexCount">The number of vertices</param>
        /// <param name="device">The device to use.</param>
        /// <exception cref="System.ArgumentNullException">device is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">vertexSize;must be greater than 0</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">vertexCount;must be greater than 0</exception>
        public DynamicVertexBuffer(SharpDX.Direct3D11.Device device, int vertexSize, int vertexCount)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (vertexSize <= 0)
            {
                throw new ArgumentOutOfRangeException("vertexSize", "must be greater than 0");
            }

            if (vertexCount <= 0)
            {
                throw new ArgumentOutOfRangeException("vertexCount", "must be greater than 0");
            }

            // Dynamic usage with CPU write access lets the CPU update vertices, and the only
            // binding is as a vertex buffer.
            var description = new SharpDX.Direct3D11.BufferDescription()
            {
                BindFlags = SharpDX.Direct3D11.BindFlags.VertexBuffer,
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Write,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = SharpDX.Direct3D11.ResourceUsage.Dynamic
            };

            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;
            // This buffer is not registered with any resource tracker, unlike the other buffers.
            this.buffer = new SharpDX.Direct3D11.Buffer(device, description);
        }

        /// <summary>
        /// Creates a new dynamic buffer
        /// </summary>
        /// <typeparam name="T">Type of the vertex structure</typeparam>
        /// <param name="device">The device to use.</param>
        /// <param name="elementCount">The number of vertices</param>
        /// <returns>a new instance of <see cref="DynamicVertexBuffer"/></returns>
        public static DynamicVertexBuffer Create<T>(SharpDX.Direct3D11.Device device, int elementCount) where T : struct
        {
            return new DynamicVertexBuffer(device, SharpDX.Utilities.SizeOf<T>(), elementCount);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless.
            if (this.buffer != null)
            {
                this.buffer.Dispose();
                this.buffer = null;
            }
        }

        /// <summary>
        /// Convert this buffer to its internal object
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <returns>the internal buffer object</returns>
        public static implicit operator SharpDX.Direct3D11.Buffer(DynamicVertexBuffer vertexBuffer)
        {
            // Returns null after Dispose.
            return vertexBuffer.buffer;
        }

        /// <summary>
        /// Convert this vertex buffer to a view that can be bound to the input assembler
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer.</param>
        /// <returns>the DirectX view on this buffer</returns>
        public static implicit operator VertexBufferReadView(DynamicVertexBuffer vertexBuffer)
        {
            // Every conversion builds a new view covering all vertices from index 0, with the
            // count known on the CPU.
            var view = new VertexBufferReadView
            {
                Buffer = vertexBuffer.buffer,
                FirstVertexLocation = 0,
                VertexCountView = new VertexCounterView
                {
                    IsInGpuBuffer = false,
                    VertexCount = vertexBuffer.ElementCount
                },
                VertexSize = vertexBuffer.vertexSize
            };

            return view;
        }
    }
}
