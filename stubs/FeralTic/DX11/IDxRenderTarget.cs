// Stand-in for FeralTic's IDxRenderTarget (the FeralTic DX11 layer, see README.md): something a
// render target stack can draw into.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxRenderTarget
    {
        RenderTargetView RenderView { get; }

        int Width { get; }

        int Height { get; }
    }
}
