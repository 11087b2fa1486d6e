// Stand-in for FeralTic's DX11TextureArray2D (the FeralTic DX11 layer, see README.md): a texture
// of several slices of one size and format.
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11TextureArray2D : DX11Texture2D
    {
        internal DX11TextureArray2D(Texture2D resource) : base(resource) { }
    }
}
