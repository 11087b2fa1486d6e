// Stand-in for FeralTic's IDxTexture1D (the FeralTic DX11 layer, see README.md): a 1D texture
// that shaders read.
namespace FeralTic.DX11
{
    public interface IDxTexture1D : IDxShaderResource
    {
    }
}
