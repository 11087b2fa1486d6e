// Stand-in for FeralTic's IDxTexture1D (the FeralTic DX11 layer, see README.md): a 1D texture
// that shaders read.
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11
{
    public interface IDxTexture1D : IDxShaderResource
    {
        Texture1D Resource { get; }

        int Width { get; }

        Format Format { get; }
    }
}
