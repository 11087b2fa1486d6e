// Stand-in for the slices of FeralTic's texture arrays and cubes (the FeralTic DX11 layer, see
// README.md): one slice of a 2D texture array, drawn into and read on its own.
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11SliceRenderTarget : IDxRenderTarget, IDxShaderResource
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
            Width = description.Width;
            Height = description.Height;
        }

        public RenderTargetView RenderView { get; private set; }

        public ShaderResourceView ShaderView { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        internal void Release()
        {
            ShaderView.Dispose();
            RenderView.Dispose();
        }
    }
}
