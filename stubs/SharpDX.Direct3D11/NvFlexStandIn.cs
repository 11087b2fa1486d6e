// Stand-in for SharpDX.Direct3D11 (see README.md): the device side of the NVIDIA Flex stand-in
// (../NvFlex/NvFlex.c). The program registers Direct3D 11 buffers with Flex by their native
// pointers; here those pointers stand for the buffers below, so the Flex stand-in reads and writes
// a registered buffer's bytes through the two callbacks that the first device hands it.
using System;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    internal static class NvFlexStandIn
    {
        private delegate void CopyBytes(IntPtr buffer, int offset, IntPtr data, int bytes);

        [DllImport("NvFlexReleaseD3D_x64")]
        private static extern void NvFlexStandInRegister(IntPtr read, IntPtr write);

        // Held for the life of the process: native code keeps their pointers.
        private static readonly CopyBytes read = OnRead;
        private static readonly CopyBytes write = OnWrite;
        private static bool registered;

        /// <summary>
        /// Hands the callbacks to the Flex stand-in once; without that library (not built here)
        /// nothing is registered, and the program's Flex calls fail as they would.
        /// </summary>
        public static void Register()
        {
            if (registered) return;
            registered = true;
            try
            {
                NvFlexStandInRegister(Marshal.GetFunctionPointerForDelegate(read), Marshal.GetFunctionPointerForDelegate(write));
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        private static void OnRead(IntPtr bufferPointer, int offset, IntPtr data, int bytes)
        {
            var buffer = StandInObject.Resolve<Buffer>(bufferPointer);
            if (buffer == null) return;
            var content = buffer.Subresources[0];
            Marshal.Copy(content, offset, data, Math.Max(0, Math.Min(bytes, content.Length - offset)));
        }

        private static void OnWrite(IntPtr bufferPointer, int offset, IntPtr data, int bytes)
        {
            var buffer = StandInObject.Resolve<Buffer>(bufferPointer);
            if (buffer == null) return;
            var content = buffer.Subresources[0];
            Marshal.Copy(data, content, offset, Math.Max(0, Math.Min(bytes, content.Length - offset)));
        }
    }
}
