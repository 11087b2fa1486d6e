/*
 * Wrap raw native pointers: FlexBuffer holds a buffer handle, and IFlexBuffer exposes one and is
 * disposable.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public struct FlexBuffer
    {
        public System.IntPtr Handle;
    }
}

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public interface IFlexBuffer : System.IDisposable
    {
        System.IntPtr NativePointer { get; }
    }
}
