// Stand-in for FeralTic's DxDevice (the FeralTic DX11 layer, see README.md): the Direct3D 11
// device with the DXGI, Direct2D and DirectWrite factories made beside it, on the SharpDX
// stand-in.
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class DxDevice : IDisposable
    {
        private readonly SharpDX.Direct3D11.Device created;

        public DxDevice(DeviceCreationFlags flags, int adapter)
        {
            Factory = new SharpDX.DXGI.Factory();
            // The stand-in's pointer is a weak handle to the device made here, so it is kept.
            created = new SharpDX.Direct3D11.Device(DriverType.Hardware, flags, FeatureLevel.Level_11_0);
            Device = new Device1(created.NativePointer);
            using (var dxgiDevice = Device.QueryInterface<SharpDX.DXGI.Device>())
                Adapter = dxgiDevice.Adapter;
            D2DFactory = new SharpDX.Direct2D1.Factory();
            DWriteFactory = new SharpDX.DirectWrite.Factory1();
        }

        /// <summary>The DXGI adapter of the device (the stand-in machine has one).</summary>
        public SharpDX.DXGI.Adapter Adapter { get; private set; }

        public Device1 Device { get; private set; }

        public SharpDX.DXGI.Factory Factory { get; private set; }

        public SharpDX.Direct2D1.Factory D2DFactory { get; private set; }

        public SharpDX.DirectWrite.Factory1 DWriteFactory { get; private set; }

        /// <summary>Where a Direct3D 11 device is asked for, a DxDevice gives its own.</summary>
        public static implicit operator SharpDX.Direct3D11.Device(DxDevice device)
        {
            return device.Device;
        }

        public virtual void Dispose()
        {
            DWriteFactory.Dispose();
            D2DFactory.Dispose();
            Device.Dispose();
            Factory.Dispose();
        }
    }
}
