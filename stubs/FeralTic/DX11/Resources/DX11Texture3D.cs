// Stand-in for FeralTic's DX11Texture3D (the FeralTic DX11 layer, see README.md): a volume texture
// loaded from a file, read by shaders.
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11Texture3D : IDxTexture3D, IDisposable
    {
        /// <summary>The data's slices are the depth slices of the volume's one mip.</summary>
        internal DX11Texture3D(DxDevice device, TextureData data)
        {
            int slicePitch = data.Subresources[0].Length;
            var volume = new byte[slicePitch * data.ArraySize];
            for (int slice = 0; slice < data.ArraySize; slice++)
                System.Buffer.BlockCopy(data.Subresources[slice], 0, volume, slice * slicePitch, slicePitch);
            var handle = GCHandle.Alloc(volume, GCHandleType.Pinned);
            try
            {
                Resource = new Texture3D(device.Device, new Texture3DDescription
                {
                    Width = data.Width,
                    Height = data.Height,
                    Depth = data.ArraySize,
                    MipLevels = 1,
                    Format = data.Format,
                    Usage = ResourceUsage.Immutable,
                    BindFlags = BindFlags.ShaderResource
                }, new[] { new DataBox(handle.AddrOfPinnedObject(), slicePitch / data.Height, slicePitch) });
            }
            finally
            {
                handle.Free();
            }
            ShaderView = new ShaderResourceView(device.Device, Resource);
        }

        public Texture3D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public int Depth { get { return Resource.Description.Depth; } }

        public Format Format { get { return Resource.Description.Format; } }

        public ShaderResourceView ShaderView { get; private set; }

        public void Dispose()
        {
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
