/*
 * Creates and owns a Flex library instance bound to a Direct3D 11 device and immediate context.
 * Buffers, meshes, distance fields and solver calls all go through LibraryPointer. Dispose shuts
 * the library down once.
 */
using System;

using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexLibrary : IDisposable
    {
        IntPtr libraryPointer;

        FlexInitDescription initDescription;
        public FlexInitDescription Description { get { return this.initDescription; } }

        public FlexLibrary(SharpDX.Direct3D11.Device device, SharpDX.Direct3D11.DeviceContext context, FlexErrorDelegate errorReport = null)
        {
            // Starts from the Direct3D 11 preset and fills in only the native device and context
            // pointers.
            FlexInitDescription initDesc = FlexInitDescription.Direct3D11;
            initDesc.RenderDevice = device.NativePointer;
            initDesc.RenderContext = context.NativePointer;

            // With no delegate, a zero pointer is passed. The delegate is not stored here, so the
            // caller must keep it referenced for as long as the library may call it.
            IntPtr nativeErrorReportDelegate = errorReport != null ? Marshal.GetFunctionPointerForDelegate(errorReport) : IntPtr.Zero;

            this.libraryPointer = FlexImports.NvFlexInit(120, nativeErrorReportDelegate, ref initDesc);
            // Copied after the call because initDesc is passed by ref, so any values written back
            // by the native side are kept.
            this.initDescription = initDesc;
        }

        public IntPtr LibraryPointer { get { return this.libraryPointer; } }

        public void Dispose()
        {
            // Zeroing the pointer makes repeated Dispose calls skip the native shutdown.
            if (this.libraryPointer != IntPtr.Zero)
            {
                FlexImports.NvFlexShutdown(this.libraryPointer);
                this.libraryPointer = IntPtr.Zero;
            }
        }
    }
}
