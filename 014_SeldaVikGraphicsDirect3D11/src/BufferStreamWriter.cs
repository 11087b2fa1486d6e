using SharpDX.Direct3D11;
using SharpDX;
using System;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Stream writer which maps/unmaps the buffer as it's being created/disposed 
    /// </summary>
    public struct BufferStreamWriter : IDisposable
    {
        /// <summary>
        /// Readonly access to the referenced deviceContext
        /// </summary>
        private readonly DeviceContext deviceContext;
        /// <summary>
        /// Readonly access to the referenced buffer
        /// </summary>
        private readonly Buffer buffer;
        /// <summary>
        /// The underlying datastream
        /// </summary>
        private readonly DataStream dataStream;
        /// <summary>
        /// Did we dispose this yet?
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Stream over the locked buffer
        /// </summary>
        public DataStream DataStream
        {
            get
            {
                // After Dispose the mapping is gone, so handing out the stream would let writes go
                // to memory the buffer no longer owns.
                if (isDisposed)
                    throw new ObjectDisposedException("buffer reader");
                return dataStream;
            }
        }

        /// <summary>
        /// The internal convenience constructor 
        /// </summary>
        /// <param name="deviceContext"></param>
        /// <param name="buffer"></param>
        internal BufferStreamWriter(DeviceContext deviceContext, Buffer buffer)
        {
            this.deviceContext = deviceContext;
            this.buffer = buffer;
            this.isDisposed = false;
            // Maps with WriteDiscard, so the previous contents are discarded and the caller must
            // write every byte the GPU will read before disposing.
            deviceContext.MapSubresource(this.buffer, MapMode.WriteDiscard, MapFlags.None, out dataStream);
        }
        /// <summary>
        /// Unlocks the buffer from the device.
        /// </summary>
        public void Dispose()
        {
            // Unmaps subresource 0, the one mapped in the constructor. Nothing guards a second
            // call, so disposing twice unmaps twice; because this is a struct, a copy keeps its
            // own flag and disposing both copies does the same.
            deviceContext.UnmapSubresource(buffer, 0);
            isDisposed = true;
        }
    }
}
