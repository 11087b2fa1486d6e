/*
 * Keeps per-queue histories of Vector4 values in two float RGBA render targets. Each texture is
 * QueueSize texels wide and QueueCount texels tall, so a row holds one queue and a column one
 * history slot. DataBuffer holds one new value per queue. Increment advances a clamped Offset and
 * swaps the two textures, so the texture just written becomes the one read next.
 */
namespace SeldaVik.Core.DX11.Rendering.Misc {
    using System;
    using System.Linq;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D11;

    public class TextureQueue {
        DX11RenderTarget2D read, write;
        public DX11RenderTarget2D DataTextureRead {
            get { return read; }
        }
        public DX11RenderTarget2D DataTextureWrite {
            get { return write; }
        }
        int offset;
        public DX11StructuredBuffer DataBuffer { get; private set; }
        public int QueueCount { get; private set; }
        public int QueueSize { get; private set; }
        public int Offset {
            get { return offset; }
        }
        public TextureQueue(RenderDevice device, int count, int size) {
            this.offset = 0;
            this.QueueCount = count;
            this.QueueSize = size;
            this.DataBuffer = DX11StructuredBuffer.CreateDynamic<Vector4>(device, count);
            // R32G32B32A32_Float stores a full Vector4 per texel, matching the element type of
            // DataBuffer.
            this.read = new DX11RenderTarget2D(device, QueueSize, QueueCount, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R32G32B32A32_Float);
            this.write = new DX11RenderTarget2D(device, QueueSize, QueueCount, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R32G32B32A32_Float);
        }
        public void Reset() {
            this.offset = 0;
        }
        /// <summary>
        /// Offset stops at QueueSize. After the swap, DataTextureRead returns the texture written
        /// during the last step.
        /// </summary>
        public void Increment() {
            this.offset++;
            this.offset = Math.Min(this.offset, QueueSize);
            Utilities.Swap<DX11RenderTarget2D>(ref read, ref write);
        }
        public void Dispose() {
            DataBuffer.Dispose();
            DataTextureRead.Dispose();
            DataTextureWrite.Dispose();
        }
    }
}
