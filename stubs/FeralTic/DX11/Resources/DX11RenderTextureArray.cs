// Stand-in for FeralTic's DX11RenderTextureArray (the FeralTic DX11 layer, see README.md): a 2D
// texture array drawn into (all slices at once, or one slice through Slices) and read through its
// shader view.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11RenderTextureArray : IDxRenderTarget, IDxShaderResource, IDisposable
    {
        public DX11RenderTextureArray(DxDevice device, int width, int height, int elementCount, Format format, bool mipMaps = false)
        {
            Resource = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = mipMaps ? 0 : 1,
                ArraySize = elementCount,
                Format = format,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                OptionFlags = mipMaps ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None
            });
            ShaderView = new ShaderResourceView(device.Device, Resource);
            var render = new RenderTargetViewDescription { Format = format, Dimension = RenderTargetViewDimension.Texture2DArray };
            render.Texture2DArray = new RenderTargetViewDescription.Texture2DArrayResource { ArraySize = elementCount };
            RenderView = new RenderTargetView(device.Device, Resource, render);
            Slices = new DX11SliceRenderTarget[elementCount];
            for (var i = 0; i < elementCount; i++)
                Slices[i] = new DX11SliceRenderTarget(device, Resource, i);
        }

        public Texture2D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public int ElementCount { get { return Resource.Description.ArraySize; } }

        public ShaderResourceView ShaderView { get; private set; }

        public RenderTargetView RenderView { get; private set; }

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
