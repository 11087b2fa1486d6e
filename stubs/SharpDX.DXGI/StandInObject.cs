// Stand-in plumbing for the SharpDX device stand-ins (see README.md), not a SharpDX API: with no
// native DirectX runtime, the "native pointer" of a stood-in object is a handle to the object
// itself, so that wrapping that pointer in another type (new Device1(device.NativePointer),
// QueryInterface) reaches the same object, and disposing releases nothing native.
using System;
using System.Runtime.InteropServices;

namespace SharpDX.DXGI
{
    public abstract class StandInObject : ComObject
    {
        protected StandInObject()
        {
            NativePointer = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
        }

        /// <summary>Wraps the pointer of another stood-in object: the wrapper shares its pointer.</summary>
        protected StandInObject(IntPtr nativePointer)
        {
            NativePointer = nativePointer;
        }

        /// <summary>The stood-in object a pointer was made for, or null.</summary>
        public static T Resolve<T>(IntPtr nativePointer) where T : class
        {
            return nativePointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(nativePointer).Target as T;
        }

        /// <summary>The object this one wraps (itself when it was made directly).</summary>
        protected T Original<T>() where T : class
        {
            return Resolve<T>(NativePointer) ?? this as T;
        }

        public override T QueryInterface<T>()
        {
            return this as T ?? (T)Activator.CreateInstance(typeof(T), NativePointer);
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
