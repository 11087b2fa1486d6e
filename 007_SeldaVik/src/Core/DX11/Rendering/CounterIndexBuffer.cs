/*
 * A double-buffered store for triangle indices made of two counter buffers, each holding
 * maxindicescount Int3 elements. One buffer is written and the other is read. Swap exchanges their
 * roles, so what was last written becomes the next read source.
 */
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    public class CounterIndexBuffer : IIndexBufferDataStore, IDisposable
    {
        private DX11StructuredBuffer appendindexbuffer;
        private DX11StructuredBuffer readindexbuffer;

        public CounterIndexBuffer(RenderDevice device, int maxindicescount) {
            this.appendindexbuffer = DX11StructuredBuffer.CreateCounter<Int3>(device, maxindicescount);
            this.readindexbuffer = DX11StructuredBuffer.CreateCounter<Int3>(device, maxindicescount);
        }

        public DX11StructuredBuffer IndexReadBuffer {
            get {
                return readindexbuffer;
            }
        }

        public DX11StructuredBuffer IndexWriteBuffer {
            get {
                return appendindexbuffer;
            }
        }

        public void Swap() {
            // Only the references are exchanged; no buffer data is copied.
            Utilities.Swap(ref readindexbuffer, ref appendindexbuffer);
        }

        public void Dispose() {
            this.appendindexbuffer.Dispose();
            this.readindexbuffer.Dispose();
        }
    }
}
