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
        private DX11StructuredBuffer(Buffer buffer, int elementCount, int stride)
        {
            Buffer = buffer;
            ElementCount = elementCount;
            Stride = stride;
        }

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

        /// <summary>Null for the null buffer.</summary>
        public Buffer Buffer { get; private set; }

        public int ElementCount { get; private set; }

        public int Stride { get; private set; }

        /// <summary>Null for staging buffers and the null buffer.</summary>
        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>Null unless the buffer was made writeable.</summary>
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

        /// <summary>No buffer and no views: binding it unbinds the slot.</summary>
        public static DX11StructuredBuffer NullBuffer()
        {
            return new DX11StructuredBuffer(null, 0, 0);
        }

        /// <summary>An empty buffer of the same size that the CPU can read, with no views: copy into it, then read it.</summary>
        public DX11StructuredBuffer AsStaging()
        {
            var buffer = new Buffer(Buffer.Device, new BufferDescription
            {
                SizeInBytes = ElementCount * Stride,
                Usage = ResourceUsage.Staging,
                CpuAccessFlags = CpuAccessFlags.Read,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                StructureByteStride = Stride
            });
            return new DX11StructuredBuffer(buffer, ElementCount, Stride);
        }

        /// <summary>Writes the elements from the start of the buffer.</summary>
        public void WriteData<T>(RenderContext context, T[] data) where T : struct
        {
            context.Context.UpdateSubresource(data, Buffer);
        }

        /// <summary>Writes the first count elements from the start of the buffer.</summary>
        public void WriteData<T>(RenderContext context, T[] data, int count) where T : struct
        {
            var part = new T[count];
            Array.Copy(data, part, count);
            WriteData(context, part);
        }

        /// <summary>All ElementCount elements.</summary>
        public T[] ReadData<T>(RenderContext context) where T : struct
        {
            var stream = MapForRead(context);
            try
            {
                return stream.ReadRange<T>(ElementCount);
            }
            finally
            {
                Unmap(context);
            }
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
            if (Buffer != null) Buffer.Dispose();
        }
    }
}
