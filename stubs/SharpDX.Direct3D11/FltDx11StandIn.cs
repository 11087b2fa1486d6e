// Stand-in for SharpDX.Direct3D11 (see README.md): the managed side of the flt.dx11.dll stand-in
// (native/flt_dx11.c). The program calls flt.dx11.dll with native device, context and buffer
// pointers; here those pointers stand for the objects below, so the native entry points hand the
// calls back to this class, which the first device registers.
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpDX.Direct3D11
{
    internal static class FltDx11StandIn
    {
        private delegate int CreateInputLayout(IntPtr device, IntPtr elements, int count, IntPtr byteCode, int byteCodeSize, out IntPtr result);
        private delegate void WriteCBuffer(IntPtr context, IntPtr buffer, IntPtr data, int length);
        private delegate IntPtr MapCBuffer(IntPtr context, IntPtr buffer);
        private delegate void UnmapCBuffer(IntPtr context, IntPtr buffer);

        [DllImport("flt.dx11.dll")]
        private static extern void flt_dx11_standin_register(IntPtr createInputLayout, IntPtr writeCBuffer, IntPtr mapCBuffer, IntPtr unmapCBuffer);

        // Held for the life of the process: native code keeps their pointers.
        private static readonly CreateInputLayout createInputLayout = OnCreateInputLayout;
        private static readonly WriteCBuffer writeCBuffer = OnWriteCBuffer;
        private static readonly MapCBuffer mapCBuffer = OnMapCBuffer;
        private static readonly UnmapCBuffer unmapCBuffer = OnUnmapCBuffer;

        // The program only wraps the pointer it gets back, so the layouts made here are kept.
        private static readonly List<InputLayout> layouts = new List<InputLayout>();
        private static bool registered;

        /// <summary>
        /// Hands the callbacks to flt.dx11.dll once. Without the native library (not built here)
        /// nothing is registered, and the program's own call to flt.dx11.dll fails as it would.
        /// </summary>
        public static void Register()
        {
            if (registered) return;
            registered = true;
            try
            {
                flt_dx11_standin_register(Marshal.GetFunctionPointerForDelegate(createInputLayout), Marshal.GetFunctionPointerForDelegate(writeCBuffer),
                    Marshal.GetFunctionPointerForDelegate(mapCBuffer), Marshal.GetFunctionPointerForDelegate(unmapCBuffer));
                FltFx11StandIn.Register();
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>Reads the D3D11_INPUT_ELEMENT_DESC array (32 bytes an element on x64).</summary>
        private static int OnCreateInputLayout(IntPtr devicePointer, IntPtr elements, int count, IntPtr byteCode, int byteCodeSize, out IntPtr result)
        {
            result = IntPtr.Zero;
            var device = StandInObject.Resolve<Device>(devicePointer);
            if (device == null) return Result.Fail.Code;
            var stride = IntPtr.Size + 6 * sizeof(int);
            var inputElements = new InputElement[count];
            for (var i = 0; i < count; i++)
            {
                var e = elements + i * stride;
                var o = IntPtr.Size;
                inputElements[i] = new InputElement
                {
                    SemanticName = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(e)), SemanticIndex = Marshal.ReadInt32(e, o),
                    Format = (Format)Marshal.ReadInt32(e, o + 4), Slot = Marshal.ReadInt32(e, o + 8), AlignedByteOffset = Marshal.ReadInt32(e, o + 12),
                    Classification = (InputClassification)Marshal.ReadInt32(e, o + 16), InstanceDataStepRate = Marshal.ReadInt32(e, o + 20)
                };
            }
            var bytes = new byte[byteCodeSize];
            Marshal.Copy(byteCode, bytes, 0, byteCodeSize);
            var layout = new InputLayout(device, bytes, inputElements);
            lock (layouts) layouts.Add(layout);
            result = layout.NativePointer;
            return Result.Ok.Code;
        }

        private static void OnWriteCBuffer(IntPtr context, IntPtr buffer, IntPtr data, int length)
        {
            var pointer = OnMapCBuffer(context, buffer);
            if (pointer == IntPtr.Zero) return;
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            Marshal.Copy(bytes, 0, pointer, length);
            OnUnmapCBuffer(context, buffer);
        }

        private static IntPtr OnMapCBuffer(IntPtr contextPointer, IntPtr bufferPointer)
        {
            var context = StandInObject.Resolve<DeviceContext>(contextPointer);
            var buffer = StandInObject.Resolve<Buffer>(bufferPointer);
            if (context == null || buffer == null) return IntPtr.Zero;
            DataStream stream;
            return context.MapSubresource(buffer, 0, MapMode.WriteDiscard, MapFlags.None, out stream).DataPointer;
        }

        private static void OnUnmapCBuffer(IntPtr contextPointer, IntPtr bufferPointer)
        {
            var context = StandInObject.Resolve<DeviceContext>(contextPointer);
            var buffer = StandInObject.Resolve<Buffer>(bufferPointer);
            if (context != null && buffer != null) context.UnmapSubresource(buffer, 0);
        }
    }
}
