/*
 * Map only selected pointer fields of native buffer records at fixed byte offsets; the 8-byte
 * spacing of 16, 24 and 32 assumes 64-bit pointers.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Explicit)]
    public struct DxBuffer
    {
        [FieldOffset(16)]
        public System.IntPtr SrvPointer;
        [FieldOffset(24)]
        public System.IntPtr UavPointer;
        [FieldOffset(32)]
        public System.IntPtr BufferPointer;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct NvBuffer
    {
        [FieldOffset(40)]
        public System.IntPtr ResourcePointer;
    }
}
