// Stand-in for FeralTic's DX11TextureCube (the FeralTic DX11 layer, see README.md): a texture of
// six faces, flagged as a cube.
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public class DX11TextureCube : DX11Texture2D
    {
        internal DX11TextureCube(Texture2D resource) : base(resource) { }
    }
}
