// Stand-in for FeralTic's RenderStates (the FeralTic DX11 layer, see README.md): a device's named
// state collections of every kind together.
namespace FeralTic.DX11
{
    public class RenderStates
    {
        internal RenderStates(BlendStates blend, DepthStencilStates depthStencil, RasterizerStates rasterizer, SamplerStates sampler)
        {
            Blend = blend;
            DepthStencil = depthStencil;
            Rasterizer = rasterizer;
            Sampler = sampler;
        }

        public BlendStates Blend { get; private set; }

        public DepthStencilStates DepthStencil { get; private set; }

        public RasterizerStates Rasterizer { get; private set; }

        public SamplerStates Sampler { get; private set; }
    }
}
