// Stand-in for FeralTic's IDxDepthStencil (the FeralTic DX11 layer, see README.md): a depth buffer
// a render target stack can test and write against.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxDepthStencil
    {
        DepthStencilView DepthView { get; }

        /// <summary>Bound when depth is only tested, so its shader view may be read meanwhile.</summary>
        DepthStencilView ReadOnlyView { get; }
    }
}
