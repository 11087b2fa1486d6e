// Stand-in for the slices of FeralTic's texture arrays and cubes (the FeralTic DX11 layer, see
// README.md): one slice of a 2D texture array, drawn into and read on its own; its views are the
// array's to release.
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11SliceRenderTarget : IDxRenderTarget, IDxTexture2D
    {
        internal DX11SliceRenderTarget(DxDevice device, Texture2D texture, int slice)
        {
            var description = texture.Description;
            var render = new RenderTargetViewDescription { Format = description.Format, Dimension = RenderTargetViewDimension.Texture2DArray };
            render.Texture2DArray = new RenderTargetViewDescription.Texture2DArrayResource { FirstArraySlice = slice, ArraySize = 1 };
            RenderView = new RenderTargetView(device.Device, texture, render);
            var shader = new ShaderResourceViewDescription { Format = description.Format, Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DArray };
            shader.Texture2DArray = new ShaderResourceViewDescription.Texture2DArrayResource { MipLevels = description.MipLevels, FirstArraySlice = slice, ArraySize = 1 };
            ShaderView = new ShaderResourceView(device.Device, texture, shader);
            Resource = texture;
        }

        /// <summary>The whole array (or cube) the slice is of.</summary>
        public Texture2D Resource { get; private set; }

        public Format Format { get { return Resource.Description.Format; } }

        public RenderTargetView RenderView { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        /// <summary>Releases nothing: the array (or cube) owns the slice's views.</summary>
        public void Dispose()
        {
        }

        internal void Release()
        {
            ShaderView.Dispose();
            RenderView.Dispose();
        }
    }
}
