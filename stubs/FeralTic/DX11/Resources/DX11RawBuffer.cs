// Stand-in for FeralTic's DX11RawBuffer (the FeralTic DX11 layer, see README.md): a buffer of
// 32-bit words read and written through raw (byte address) views; the bytes live in the SharpDX
// stand-in's Buffer.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DX11RawBuffer : IDxShaderResource, IDxUnorderedResource, IDisposable
    {
        private DX11RawBuffer(Buffer buffer, int size)
        {
            Buffer = buffer;
            Size = size;
        }

        private DX11RawBuffer(DxDevice device, int size, ResourceUsage usage, RawBufferBindings bindings, DataStream data)
        {
            bindings = bindings ?? new RawBufferBindings();
            var writeable = usage == ResourceUsage.Default && bindings.WriteMode != eRawBufferWriteMode.None;
            var description = new BufferDescription
            {
                SizeInBytes = size,
                Usage = usage,
                BindFlags = BindFlags.ShaderResource
                    | (writeable ? BindFlags.UnorderedAccess : BindFlags.None)
                    | (bindings.AllowVertexBuffer ? BindFlags.VertexBuffer : BindFlags.None)
                    | (bindings.AllowIndexBuffer ? BindFlags.IndexBuffer : BindFlags.None),
                CpuAccessFlags = usage == ResourceUsage.Dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferAllowRawViews
                    | (bindings.WriteMode == eRawBufferWriteMode.Counter ? ResourceOptionFlags.DrawIndirectArguments : ResourceOptionFlags.None)
            };
            Buffer = new Buffer(device.Device, data, description);
            Size = size;

            var srv = new ShaderResourceViewDescription { Format = SharpDX.DXGI.Format.R32_Typeless, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.ExtendedBuffer };
            srv.BufferEx.ElementCount = size / 4;
            srv.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.Raw;
            ShaderView = new ShaderResourceView(device.Device, Buffer, srv);
            if (writeable)
            {
                var uav = new UnorderedAccessViewDescription { Format = SharpDX.DXGI.Format.R32_Typeless, Dimension = UnorderedAccessViewDimension.Buffer };
                uav.Buffer.ElementCount = size / 4;
                uav.Buffer.Flags = UnorderedAccessViewBufferFlags.Raw;
                UnorderedView = new UnorderedAccessView(device.Device, Buffer, uav);
            }
        }

        public Buffer Buffer { get; private set; }

        /// <summary>The size in bytes.</summary>
        public int Size { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>Null unless the buffer was made writeable with a write mode.</summary>
        public UnorderedAccessView UnorderedView { get; private set; }

        public static DX11RawBuffer CreateImmutable(DxDevice device, DataStream data, RawBufferBindings bindings)
        {
            return new DX11RawBuffer(device, (int)data.Length, ResourceUsage.Immutable, bindings, data);
        }

        public static DX11RawBuffer CreateDynamic(DxDevice device, int size)
        {
            return new DX11RawBuffer(device, size, ResourceUsage.Dynamic, null, null);
        }

        public static DX11RawBuffer CreateWriteable(DxDevice device, int size, RawBufferBindings bindings)
        {
            return new DX11RawBuffer(device, size, ResourceUsage.Default, bindings, null);
        }

        /// <summary>A buffer the CPU can read of the source's size, with no views; copy into it, then map it.</summary>
        public static DX11RawBuffer CreateStaging(DX11RawBuffer source)
        {
            var description = new BufferDescription
            {
                SizeInBytes = source.Size,
                Usage = ResourceUsage.Staging,
                CpuAccessFlags = CpuAccessFlags.Read
            };
            return new DX11RawBuffer(new Buffer(source.Buffer.Device, description), source.Size);
        }

        /// <summary>The bytes from the start, discarded first; Unmap when written.</summary>
        public DataStream MapForWrite(RenderContext context)
        {
            DataStream stream;
            context.Context.MapSubresource(Buffer, MapMode.WriteDiscard, MapFlags.None, out stream);
            return stream;
        }

        /// <summary>The bytes from the start; Unmap when read.</summary>
        public DataStream MapForRead(RenderContext context)
        {
            DataStream stream;
            context.Context.MapSubresource(Buffer, MapMode.Read, MapFlags.None, out stream);
            return stream;
        }

        public void Unmap(RenderContext context)
        {
            context.Context.UnmapSubresource(Buffer, 0);
        }

        public void Dispose()
        {
            if (UnorderedView != null) UnorderedView.Dispose();
            if (ShaderView != null) ShaderView.Dispose();
            Buffer.Dispose();
        }
    }
}
