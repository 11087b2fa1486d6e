// Stand-in for FeralTic's DX11CubeRenderTarget (the FeralTic DX11 layer, see README.md): a cube
// texture of six square faces, drawn into all at once or a face at a time through Slices, and
// read as a cube through its shader view.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11CubeRenderTarget : IDxRenderTarget, IDxTexture2D
    {
        public DX11CubeRenderTarget(DxDevice device, int size, SampleDescription sampleDescription, Format format, bool generateMipMaps, int mipLevels)
        {
            Resource = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = size,
                Height = size,
                MipLevels = mipLevels,
                ArraySize = 6,
                Format = format,
                SampleDescription = sampleDescription,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.TextureCube | (generateMipMaps ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None)
            });
            var shader = new ShaderResourceViewDescription { Format = format, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.TextureCube };
            ShaderView = new ShaderResourceView(device.Device, Resource, shader);
            var render = new RenderTargetViewDescription { Format = format, Dimension = RenderTargetViewDimension.Texture2DArray };
            render.Texture2DArray = new RenderTargetViewDescription.Texture2DArrayResource { ArraySize = 6 };
            RenderView = new RenderTargetView(device.Device, Resource, render);
            Slices = new DX11SliceRenderTarget[6];
            for (var i = 0; i < 6; i++)
                Slices[i] = new DX11SliceRenderTarget(device, Resource, i);
        }

        public Texture2D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public Format Format { get { return Resource.Description.Format; } }

        public ShaderResourceView ShaderView { get; private set; }

        public RenderTargetView RenderView { get; private set; }

        /// <summary>The faces in the order +X, -X, +Y, -Y, +Z, -Z.</summary>
        public DX11SliceRenderTarget[] Slices { get; private set; }

        public void Dispose()
        {
            foreach (var slice in Slices)
                slice.Release();
            RenderView.Dispose();
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
