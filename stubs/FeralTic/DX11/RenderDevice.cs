// Stand-in for FeralTic's RenderDevice (the FeralTic DX11 layer, see README.md): the device the
// nodes render with, with what is made once on it: default textures, named states, primitives and
// the pool of resources lent out.
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RenderDevice : DxDevice
    {
        public RenderDevice(DeviceCreationFlags flags, int adapter) : base(flags, adapter)
        {
            DefaultTextures = new DefaultTextures(this);
            BlendStates = new BlendStates(Device);
            DepthStencilStates = new DepthStencilStates(Device);
            RasterizerStates = new RasterizerStates(Device);
            SamplerStates = new SamplerStates(Device);
            RenderStates = new RenderStates(BlendStates, DepthStencilStates, RasterizerStates, SamplerStates);
            Primitives = new DX11Primitives(this);
            ResourcePool = new ResourcePool(this);
        }

        public DefaultTextures DefaultTextures { get; private set; }

        public BlendStates BlendStates { get; private set; }

        public DepthStencilStates DepthStencilStates { get; private set; }

        public RasterizerStates RasterizerStates { get; private set; }

        public SamplerStates SamplerStates { get; private set; }

        public RenderStates RenderStates { get; private set; }

        public DX11Primitives Primitives { get; private set; }

        public ResourcePool ResourcePool { get; private set; }

        public bool IsFeatureLevel11_1 { get { return Device.FeatureLevel >= FeatureLevel.Level_11_1; } }

        public override void Dispose()
        {
            ResourcePool.Dispose();
            Primitives.Dispose();
            SamplerStates.Dispose();
            RasterizerStates.Dispose();
            DepthStencilStates.Dispose();
            BlendStates.Dispose();
            DefaultTextures.Dispose();
            base.Dispose();
        }
    }
}
