// Stand-in for SharpDX.Direct3D11 (the Direct3D 11 device stand-in, see README.md): there is
// no GPU here, so the device and what it makes live in memory.
using SharpDX.Direct3D;

namespace SharpDX.Direct3D11
{
    public class Device : ComObject
    {
        private DeviceContext immediateContext;

        public Device(DriverType driverType, DeviceCreationFlags flags, params FeatureLevel[] featureLevels)
        {
            CreationFlags = flags;
            FeatureLevel = featureLevels != null && featureLevels.Length > 0 ? featureLevels[0] : FeatureLevel.Level_11_0;
        }

        public FeatureLevel FeatureLevel { get; private set; }

        public DeviceCreationFlags CreationFlags { get; private set; }

        public DeviceContext ImmediateContext
        {
            get { return immediateContext ?? (immediateContext = new DeviceContext(this)); }
        }
    }

    public abstract class DeviceChild : ComObject
    {
        protected DeviceChild(Device device)
        {
            Device = device;
        }

        public Device Device { get; private set; }
    }
}
