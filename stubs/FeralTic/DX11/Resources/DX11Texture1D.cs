// Stand-in for FeralTic's DX11Texture1D (the FeralTic DX11 layer, see README.md): a one-level 1D
// texture read through its shader view, its texels written from an array.
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11Texture1D : IDxTexture1D, IDisposable
    {
        internal DX11Texture1D(DxDevice device, int width, Format format, ResourceUsage usage, IntPtr data)
        {
            var description = new Texture1DDescription
            {
                Width = width,
                MipLevels = 1,
                ArraySize = 1,
                Format = format,
                Usage = usage,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = usage == ResourceUsage.Dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None
            };
            Resource = data == IntPtr.Zero
                ? new Texture1D(device.Device, description)
                : new Texture1D(device.Device, description, new[] { new DataBox(data) });
            ShaderView = new ShaderResourceView(device.Device, Resource);
        }

        public Texture1D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public Format Format { get { return Resource.Description.Format; } }

        public ShaderResourceView ShaderView { get; private set; }

        public static DX11Texture1D CreateImmutable<T>(DxDevice device, T[] data, Format format) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return new DX11Texture1D(device, data.Length, format, ResourceUsage.Immutable, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static DX11Texture1D CreateDynamic(DxDevice device, int width, Format format)
        {
            return new DX11Texture1D(device, width, format, ResourceUsage.Dynamic, IntPtr.Zero);
        }

        /// <summary>Writes the texels from the first one.</summary>
        public void WriteData<T>(RenderContext context, T[] data) where T : struct
        {
            context.Context.UpdateSubresource(data, Resource);
        }

        public void Dispose()
        {
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
