// Stand-in for FeralTic's DX11StructuredBuffer (the FeralTic DX11 layer, see README.md): a buffer
// of elements of one stride with its shader view and, when writeable, its unordered view; the
// bytes live in the SharpDX stand-in's Buffer, so data written can be read back.
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DX11StructuredBuffer : IDxShaderResource, IDxUnorderedResource, IDisposable
    {
        protected DX11StructuredBuffer(DxDevice device, int elementCount, int stride, ResourceUsage usage, bool writeable, UnorderedAccessViewBufferFlags flags, IntPtr data)
        {
            ElementCount = elementCount;
            Stride = stride;
            var description = new BufferDescription
            {
                SizeInBytes = elementCount * stride,
                Usage = usage,
                BindFlags = BindFlags.ShaderResource | (writeable ? BindFlags.UnorderedAccess : BindFlags.None),
                CpuAccessFlags = usage == ResourceUsage.Dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                StructureByteStride = stride
            };
            Buffer = data == IntPtr.Zero ? new Buffer(device.Device, description) : new Buffer(device.Device, data, description);
            var srv = new ShaderResourceViewDescription { Format = SharpDX.DXGI.Format.Unknown, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Buffer };
            srv.Buffer.ElementCount = elementCount;
            ShaderView = new ShaderResourceView(device.Device, Buffer, srv);
            if (writeable)
            {
                var uav = new UnorderedAccessViewDescription { Format = SharpDX.DXGI.Format.Unknown, Dimension = UnorderedAccessViewDimension.Buffer };
                uav.Buffer.ElementCount = elementCount;
                uav.Buffer.Flags = flags;
                UnorderedView = new UnorderedAccessView(device.Device, Buffer, uav);
            }
        }

        public Buffer Buffer { get; private set; }

        public int ElementCount { get; private set; }

        public int Stride { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>Null for immutable and dynamic buffers.</summary>
        public UnorderedAccessView UnorderedView { get; private set; }

        public static DX11StructuredBuffer CreateImmutable<T>(DxDevice device, T[] data) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return new DX11StructuredBuffer(device, data.Length, Utilities.SizeOf<T>(), ResourceUsage.Immutable, false, UnorderedAccessViewBufferFlags.None, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static DX11StructuredBuffer CreateDynamic<T>(DxDevice device, int elementCount) where T : struct
        {
            return new DX11StructuredBuffer(device, elementCount, Utilities.SizeOf<T>(), ResourceUsage.Dynamic, false, UnorderedAccessViewBufferFlags.None, IntPtr.Zero);
        }

        public static DX11StructuredBuffer CreateWriteable<T>(DxDevice device, int elementCount, eDxBufferMode mode = eDxBufferMode.Default) where T : struct
        {
            return CreateWriteable(device, elementCount, Utilities.SizeOf<T>(), mode);
        }

        public static DX11StructuredBuffer CreateWriteable(DxDevice device, int elementCount, int stride, eDxBufferMode mode = eDxBufferMode.Default)
        {
            var flags = mode == eDxBufferMode.Append ? UnorderedAccessViewBufferFlags.Append : mode == eDxBufferMode.Counter ? UnorderedAccessViewBufferFlags.Counter : UnorderedAccessViewBufferFlags.None;
            return new DX11StructuredBuffer(device, elementCount, stride, ResourceUsage.Default, true, flags, IntPtr.Zero);
        }

        public static DX11StructuredBuffer CreateAppend<T>(DxDevice device, int elementCount) where T : struct
        {
            return CreateWriteable<T>(device, elementCount, eDxBufferMode.Append);
        }

        public static DX11StructuredBuffer CreateCounter<T>(DxDevice device, int elementCount) where T : struct
        {
            return CreateWriteable<T>(device, elementCount, eDxBufferMode.Counter);
        }

        /// <summary>Writes the elements from the start of the buffer.</summary>
        public void WriteData<T>(RenderContext context, T[] data) where T : struct
        {
            context.Context.UpdateSubresource(data, Buffer);
        }

        public void Dispose()
        {
            if (UnorderedView != null) UnorderedView.Dispose();
            ShaderView.Dispose();
            Buffer.Dispose();
        }
    }
}
