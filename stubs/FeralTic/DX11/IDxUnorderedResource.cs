// Stand-in for FeralTic's IDxUnorderedResource (the FeralTic DX11 layer, see README.md): a
// resource that shaders write through its unordered access view (and read through its shader
// view).
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public interface IDxUnorderedResource : IDxShaderResource
    {
        UnorderedAccessView UnorderedView { get; }
    }
}
