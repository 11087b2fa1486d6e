// Stand-in for FeralTic's DX11IndexBuffer (the FeralTic DX11 layer, see README.md): a buffer of
// 32-bit indices, its own or a raw buffer's that compute shaders write.
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DX11IndexBuffer : IDisposable
    {
        private readonly bool owned;

        private DX11IndexBuffer(Buffer buffer, int indicesCount, bool owned)
        {
            Buffer = buffer;
            IndicesCount = indicesCount;
            this.owned = owned;
        }

        public Buffer Buffer { get; private set; }

        public int IndicesCount { get; private set; }

        public Format Format { get { return Format.R32_UInt; } }

        public static DX11IndexBuffer CreateImmutable(DxDevice device, int[] indices)
        {
            var handle = GCHandle.Alloc(indices, GCHandleType.Pinned);
            try
            {
                var buffer = new Buffer(device.Device, handle.AddrOfPinnedObject(), new BufferDescription
                {
                    SizeInBytes = indices.Length * 4,
                    Usage = ResourceUsage.Immutable,
                    BindFlags = BindFlags.IndexBuffer
                });
                return new DX11IndexBuffer(buffer, indices.Length, true);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>The raw buffer's own bytes as indices (it must allow index buffer binding); it stays the raw buffer's to dispose.</summary>
        public static DX11IndexBuffer CreateFromRawBuffer(DxDevice device, DX11RawBuffer rawBuffer)
        {
            return new DX11IndexBuffer(rawBuffer.Buffer, rawBuffer.Size / 4, false);
        }

        /// <summary>The stand-in's input assembler keeps no index buffer, so this sets nothing more.</summary>
        public void Bind(RenderContext context)
        {
        }

        public void Dispose()
        {
            if (owned) Buffer.Dispose();
        }
    }
}
