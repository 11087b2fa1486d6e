// Stand-in for the faces of FeralTic's cube depth stencil (the FeralTic DX11 layer, see README.md):
// one slice of a depth texture array, tested and written on its own.
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11SliceDepthStencil : IDxDepthStencil
    {
        internal DX11SliceDepthStencil(DxDevice device, Texture2D texture, Format format, int slice)
        {
            var range = new DepthStencilViewDescription.Texture2DArrayResource { FirstArraySlice = slice, ArraySize = 1 };
            DepthView = new DepthStencilView(device.Device, texture, new DepthStencilViewDescription
            {
                Format = format,
                Dimension = DepthStencilViewDimension.Texture2DArray,
                Texture2DArray = range
            });
            ReadOnlyView = new DepthStencilView(device.Device, texture, new DepthStencilViewDescription
            {
                Format = format,
                Dimension = DepthStencilViewDimension.Texture2DArray,
                Flags = DepthStencilViewFlags.ReadOnlyDepth,
                Texture2DArray = range
            });
        }

        public DepthStencilView DepthView { get; private set; }

        public DepthStencilView ReadOnlyView { get; private set; }

        internal void Release()
        {
            ReadOnlyView.Dispose();
            DepthView.Dispose();
        }
    }
}
