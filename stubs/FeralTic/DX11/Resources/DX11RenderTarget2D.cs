// Stand-in for FeralTic's DX11RenderTarget2D (the FeralTic DX11 layer, see README.md): a 2D texture
// drawn into through its render target view and read through its shader view (and written
// through an unordered view when it has one sample); a clear fills its bytes.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11RenderTarget2D : IDxTexture2D, IDxShaderResource, IDxUnorderedResource, IDxRenderTarget
    {
        /// <summary>mipLevels 0 makes the full chain; generateMipMaps lets the context generate them.</summary>
        public DX11RenderTarget2D(DxDevice device, int width, int height, SampleDescription sampleDescription, Format format, bool generateMipMaps = false, int mipLevels = 1)
        {
            var single = sampleDescription.Count <= 1;
            Resource = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = mipLevels,
                ArraySize = 1,
                Format = format,
                SampleDescription = sampleDescription,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource | (single ? BindFlags.UnorderedAccess : BindFlags.None),
                OptionFlags = generateMipMaps ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None
            });
            ShaderView = new ShaderResourceView(device.Device, Resource);
            RenderView = new RenderTargetView(device.Device, Resource);
            if (single)
                UnorderedView = new UnorderedAccessView(device.Device, Resource);
        }

        public Texture2D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public Format Format { get { return Resource.Description.Format; } }

        public ShaderResourceView ShaderView { get; private set; }

        public RenderTargetView RenderView { get; private set; }

        /// <summary>Null for a multisampled target.</summary>
        public UnorderedAccessView UnorderedView { get; private set; }

        public void Clear(RenderContext context, Color4 color)
        {
            context.Context.ClearRenderTargetView(RenderView, color);
        }

        public void Dispose()
        {
            if (UnorderedView != null) UnorderedView.Dispose();
            RenderView.Dispose();
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
