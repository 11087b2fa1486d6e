// Stand-in for SharpDX.DXGI (see README.md): the DXGI side of a device, its adapter and factory.
using System;

namespace SharpDX.DXGI
{
    public class Device : StandInObject
    {
        public Device(IntPtr nativePointer) : base(nativePointer) { }

        public Adapter Adapter { get { return GetParent<Adapter>(); } }

        /// <summary>The adapter of a device, the factory of an adapter.</summary>
        public T GetParent<T>() where T : ComObject
        {
            return (T)Activator.CreateInstance(typeof(T), NativePointer);
        }
    }

    public class Adapter : StandInObject
    {
        public Adapter(IntPtr nativePointer) : base(nativePointer) { }

        public T GetParent<T>() where T : ComObject
        {
            return (T)Activator.CreateInstance(typeof(T), NativePointer);
        }
    }
}

namespace SharpDX.DXGI
{
    public class Device3 : Device { public Device3(IntPtr nativePointer) : base(nativePointer) { } }
}
