// Stand-in for FeralTic's RenderState (the FeralTic DX11 layer, see README.md): the blend, depth
// stencil and rasterizer states pushed together on a context; a state left null is the device's
// default one.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RenderState
    {
        public BlendState Blend { get; set; }

        public DepthStencilState DepthStencil { get; set; }

        public int DepthStencilReference { get; set; }

        public RasterizerState Rasterizer { get; set; }
    }
}
