using Core = SeldaVik.Graphics;
using D3D11 = SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// An extension which allows to interpret a StructuredBufferWriteViewOption object as
    /// a native Direct3D11 buffer view flags
    /// </summary>
    public static class StructuredBufferWriteViewOptionExtensions
    {
        /// <summary>
        /// Converts SeldaVik's StructuredBufferWriteViewOption into
        /// Direct3D11's UnorderedAccessViewBufferFlags enumeration
        /// </summary>
        public static D3D11.UnorderedAccessViewBufferFlags GetNativeViewFlags(this StructuredBufferWriteViewOption viewOption)
        {
            // Every value other than Append and Counter, including values outside the enumeration,
            // maps to None.
            if (viewOption == StructuredBufferWriteViewOption.Append)
            {
                return D3D11.UnorderedAccessViewBufferFlags.Append;
            }
            else if (viewOption == StructuredBufferWriteViewOption.Counter)
            {
                return D3D11.UnorderedAccessViewBufferFlags.Counter;
            }
            return D3D11.UnorderedAccessViewBufferFlags.None;
        }
    }
}
