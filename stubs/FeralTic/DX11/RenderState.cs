// Stand-in for FeralTic's RenderState (the FeralTic DX11 layer, see README.md): the blend, depth
// stencil and rasterizer states pushed together on a context; a state left null is the device's
// default one.
using SharpDX;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RenderState
    {
        public RenderState()
        {
            BlendFactor = new Color4(1, 1, 1, 1);
            BlendSampleMask = -1;
        }

        public BlendState Blend { get; set; }

        public Color4 BlendFactor { get; set; }

        public int BlendSampleMask { get; set; }

        public DepthStencilState DepthStencil { get; set; }

        public int DepthStencilReference { get; set; }

        public RasterizerState Rasterizer { get; set; }
    }
}
