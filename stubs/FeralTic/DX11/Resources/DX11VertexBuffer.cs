// Stand-in for FeralTic's DX11VertexBuffer (the FeralTic DX11 layer, see README.md): a buffer of
// vertices of one size; when written by compute shaders it has raw views too.
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11.Resources
{
    public class DX11VertexBuffer : IDisposable
    {
        private DX11VertexBuffer(DxDevice device, int verticesCount, int vertexSize, ResourceUsage usage, eVertexBufferWriteMode mode, IntPtr data)
        {
            VerticesCount = verticesCount;
            VertexSize = vertexSize;
            var description = new BufferDescription
            {
                SizeInBytes = verticesCount * vertexSize,
                Usage = usage,
                BindFlags = BindFlags.VertexBuffer
                    | (mode == eVertexBufferWriteMode.StreamOut ? BindFlags.StreamOutput : BindFlags.None)
                    | (mode == eVertexBufferWriteMode.StructuredBuffer ? BindFlags.ShaderResource | BindFlags.UnorderedAccess : BindFlags.None),
                CpuAccessFlags = usage == ResourceUsage.Dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None,
                OptionFlags = mode == eVertexBufferWriteMode.StructuredBuffer ? ResourceOptionFlags.BufferAllowRawViews : ResourceOptionFlags.None
            };
            Buffer = data == IntPtr.Zero ? new Buffer(device.Device, description) : new Buffer(device.Device, data, description);
            if (mode == eVertexBufferWriteMode.StructuredBuffer)
            {
                var srv = new ShaderResourceViewDescription { Format = SharpDX.DXGI.Format.R32_Typeless, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.ExtendedBuffer };
                srv.BufferEx.ElementCount = description.SizeInBytes / 4;
                srv.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.Raw;
                ShaderView = new ShaderResourceView(device.Device, Buffer, srv);
                var uav = new UnorderedAccessViewDescription { Format = SharpDX.DXGI.Format.R32_Typeless, Dimension = UnorderedAccessViewDimension.Buffer };
                uav.Buffer.ElementCount = description.SizeInBytes / 4;
                uav.Buffer.Flags = UnorderedAccessViewBufferFlags.Raw;
                UnorderedView = new UnorderedAccessView(device.Device, Buffer, uav);
            }
        }

        public Buffer Buffer { get; private set; }

        public int VerticesCount { get; private set; }

        /// <summary>Bytes a vertex.</summary>
        public int VertexSize { get; private set; }

        /// <summary>Raw view, only when written by compute shaders.</summary>
        public ShaderResourceView ShaderView { get; private set; }

        /// <summary>Raw view, only when written by compute shaders.</summary>
        public UnorderedAccessView UnorderedView { get; private set; }

        /// <summary>The input elements its vertices are read as (none unless set).</summary>
        public InputElement[] InputElements { get; private set; } = new InputElement[0];

        public void SetInputElements(params InputElement[] elements)
        {
            InputElements = elements;
        }

        public static DX11VertexBuffer CreateImmutable<T>(DxDevice device, T[] vertices) where T : struct
        {
            var handle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            try
            {
                return new DX11VertexBuffer(device, vertices.Length, Utilities.SizeOf<T>(), ResourceUsage.Immutable, eVertexBufferWriteMode.None, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static DX11VertexBuffer CreateDynamic(DxDevice device, int verticesCount, int vertexSize)
        {
            return new DX11VertexBuffer(device, verticesCount, vertexSize, ResourceUsage.Dynamic, eVertexBufferWriteMode.None, IntPtr.Zero);
        }

        public static DX11VertexBuffer CreateWriteable(DxDevice device, int verticesCount, int vertexSize, eVertexBufferWriteMode mode)
        {
            return new DX11VertexBuffer(device, verticesCount, vertexSize, ResourceUsage.Default, mode, IntPtr.Zero);
        }

        public void Dispose()
        {
            if (UnorderedView != null) UnorderedView.Dispose();
            if (ShaderView != null) ShaderView.Dispose();
            Buffer.Dispose();
        }
    }
}
