// Stand-in for SharpDX.Direct3D11 (the Direct3D 11 device stand-in, see README.md): there is
// no GPU here, so the device and what it makes live in memory.
using SharpDX.Direct3D;
using SharpDX.DXGI;
using System;

namespace SharpDX.Direct3D11
{
    public class Device : StandInObject
    {
        private DeviceContext immediateContext;

        public Device(DriverType driverType, DeviceCreationFlags flags, params FeatureLevel[] featureLevels)
        {
            FltDx11StandIn.Register();
            NvFlexStandIn.Register();
            CreationFlags = flags;
            FeatureLevel = featureLevels != null && featureLevels.Length > 0 ? featureLevels[0] : FeatureLevel.Level_11_0;
        }

        /// <summary>Wraps the device a pointer stands for.</summary>
        public Device(IntPtr nativePointer) : base(nativePointer)
        {
            var original = Original<Device>();
            CreationFlags = original.CreationFlags;
            FeatureLevel = original.FeatureLevel;
            immediateContext = original.ImmediateContext;
        }

        public FeatureLevel FeatureLevel { get; private set; }

        public DeviceCreationFlags CreationFlags { get; private set; }

        /// <summary>The resource a shared handle stands for: here the handle is the resource's own pointer.</summary>
        public T OpenSharedResource<T>(IntPtr resourceHandle) where T : ComObject
        {
            return Resolve<T>(resourceHandle);
        }

        public DeviceContext ImmediateContext
        {
            get { return immediateContext ?? (immediateContext = new DeviceContext(this)); }
        }
    }

    public class Device1 : Device
    {
        public Device1(IntPtr nativePointer) : base(nativePointer) { }
    }

    public abstract class DeviceChild : StandInObject
    {
        protected DeviceChild(Device device)
        {
            Device = device;
        }

        protected DeviceChild(IntPtr nativePointer) : base(nativePointer)
        {
            Device = Original<DeviceChild>().Device;
        }

        public Device Device { get; private set; }
    }
}
