/*
 * Holds the GPU storage for a set of fixed-length Vector3 history queues. There are QueueCount
 * queues, each QueueSize entries long. DataBuffer holds one new sample per queue. The read and
 * write buffers each hold QueueCount * QueueSize elements and are swapped after every processing
 * step, so the last output becomes the next input. Offset counts steps taken since the last Reset.
 */
namespace SeldaVik.Core.DX11.Rendering.Misc {
    using System;
    using System.Linq;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D11;
    public class BufferQueue {
        DX11StructuredBuffer read,write;
        public DX11StructuredBuffer ReadBuffer {
            get { return read; }
        }
        public DX11StructuredBuffer WriteBuffer {
            get { return write; }
        }
        int offset;
        public DX11StructuredBuffer DataBuffer { get; private set; }
        public int QueueCount { get; private set; }
        public int QueueSize { get; private set; }
        public int Offset {
            get { return offset; }
        }
        public BufferQueue(RenderDevice device, int count, int size) {
            this.offset = 0;
            this.QueueCount = count;
            this.QueueSize = size;
            // Dynamic buffer with one element per queue. It supplies the newest value that gets
            // appended to each queue.
            this.DataBuffer = DX11StructuredBuffer.CreateDynamic<Vector3>(device, count);
            this.read = DX11StructuredBuffer.CreateWriteable<Vector3>(device, QueueCount * QueueSize, FeralTic.DX11.Resources.eDxBufferMode.Default);
            this.write = DX11StructuredBuffer.CreateWriteable<Vector3>(device, QueueCount * QueueSize, FeralTic.DX11.Resources.eDxBufferMode.Default);
        }
        public void Reset() {
            this.offset = 0;
        }
        /// <summary>
        /// Offset saturates at QueueSize. With QueueSize 4, six increments leave it at 4. The swap
        /// makes the buffer just written the one read on the next step.
        /// </summary>
        public void Increment() {
            this.offset++;
            this.offset = Math.Min(this.offset, QueueSize);
            Utilities.Swap<DX11StructuredBuffer>(ref read, ref write);
        }
        public void Dispose() {
            DataBuffer.Dispose();
            read.Dispose();
            write.Dispose();
        }
    }
}
