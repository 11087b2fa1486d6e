// Stand-in for FeralTic's RenderDevice (the FeralTic DX11 layer, see README.md): the device the
// nodes render with, and the default textures made on it.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RenderDevice : DxDevice
    {
        public RenderDevice(DeviceCreationFlags flags, int adapter) : base(flags, adapter)
        {
            DefaultTextures = new DefaultTextures(this);
        }

        public DefaultTextures DefaultTextures { get; private set; }

        public override void Dispose()
        {
            DefaultTextures.Dispose();
            base.Dispose();
        }
    }
}
