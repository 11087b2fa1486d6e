// Stand-in for FeralTic's IDxTexture3D (the FeralTic DX11 layer, see README.md): a volume
// texture that shaders read.
using SharpDX.DXGI;

namespace FeralTic.DX11
{
    public interface IDxTexture3D : IDxShaderResource
    {
        int Width { get; }

        int Height { get; }

        int Depth { get; }

        Format Format { get; }
    }
}
