/*
 * Mirrors a native result in sequential layout: a return code, a data pointer and a blob handle
 * that Dispose frees when non-zero.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [StructLayout(LayoutKind.Sequential)]
    public struct img_memory_result : System.IDisposable
    {
        public long retCode;
        public SharpDX.DataPointer data;
        public nint blob;

        public void Dispose()
        {
            if(blob != System.IntPtr.Zero)
                DirectXTexLib.NativeMethods.DeleteBlob(blob);
        }
    }
}
