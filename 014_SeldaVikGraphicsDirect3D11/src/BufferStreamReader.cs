/*
 * Maps a buffer for CPU reading when constructed and unmaps it on Dispose, exposing the mapped
 * memory as a DataStream in between. StagingBuffer.AcquireReadStream creates it.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    public struct BufferStreamReader : IDisposable
    {
        private readonly DeviceContext deviceContext;

        private readonly Buffer buffer;

        private readonly DataStream dataStream;

        private bool isDisposed;

        /// <summary>
        /// Throws after Dispose, because the memory is no longer mapped.
        /// </summary>
        public DataStream DataStream
        {
            get
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException("buffer reader");
                }

                return dataStream;
            }
        }

        internal BufferStreamReader(DeviceContext deviceContext, Buffer buffer)
        {
            this.deviceContext = deviceContext;
            this.buffer = buffer;
            isDisposed = false;

            // Mapping for Read needs a buffer with CPU read access, such as a staging buffer.
            deviceContext.MapSubresource(this.buffer, MapMode.Read, MapFlags.None, out dataStream);
        }

        public void Dispose()
        {
            deviceContext.UnmapSubresource(buffer, 0);
            isDisposed = true;
        }
    }
}
