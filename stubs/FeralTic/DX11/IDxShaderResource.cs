// Stand-in for FeralTic's IDxShaderResource (the FeralTic DX11 layer, see README.md): a resource
// that shaders read through its view.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxShaderResource
    {
        ShaderResourceView ShaderView { get; }
    }
}
