// Stand-in for FeralTic's RenderContext (the FeralTic DX11 layer, see README.md): the device
// context that work on a device's resources goes through.
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class RenderContext
    {
        public RenderContext(RenderDevice device)
        {
            Device = device;
            Context = device.Device.ImmediateContext;
        }

        public RenderDevice Device { get; private set; }

        public DeviceContext Context { get; private set; }
    }
}
