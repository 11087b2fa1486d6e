// Stand-in for FeralTic's DX11RenderTexture3D (the FeralTic DX11 layer, see README.md): a volume
// texture drawn into (all its depth slices through one render target view), written through its
// unordered view and read through its shader view; a clear fills its bytes.
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11RenderTexture3D : IDxTexture3D, IDxUnorderedResource, IDxRenderTarget, IDisposable
    {
        public DX11RenderTexture3D(DxDevice device, int width, int height, int depth, Format format, bool mipMaps = false)
        {
            Resource = new Texture3D(device.Device, new Texture3DDescription
            {
                Width = width,
                Height = height,
                Depth = depth,
                MipLevels = mipMaps ? 0 : 1,
                Format = format,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource | BindFlags.UnorderedAccess,
                OptionFlags = mipMaps ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None
            });
            ShaderView = new ShaderResourceView(device.Device, Resource);
            var render = new RenderTargetViewDescription { Format = format, Dimension = RenderTargetViewDimension.Texture3D };
            render.Texture3D.DepthSliceCount = depth;
            RenderView = new RenderTargetView(device.Device, Resource, render);
            var unordered = new UnorderedAccessViewDescription { Format = format, Dimension = UnorderedAccessViewDimension.Texture3D };
            unordered.Texture3D.WSize = depth;
            UnorderedView = new UnorderedAccessView(device.Device, Resource, unordered);
        }

        public Texture3D Resource { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public int Depth { get { return Resource.Description.Depth; } }

        public Format Format { get { return Resource.Description.Format; } }

        public ShaderResourceView ShaderView { get; private set; }

        public RenderTargetView RenderView { get; private set; }

        public UnorderedAccessView UnorderedView { get; private set; }

        public void Clear(RenderContext context, Color4 color)
        {
            context.Context.ClearRenderTargetView(RenderView, color);
        }

        public void Dispose()
        {
            UnorderedView.Dispose();
            RenderView.Dispose();
            ShaderView.Dispose();
            Resource.Dispose();
        }
    }
}
