using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDescription
    {
        /// <summary>
        /// offset in source array
        /// </summary>
        public int srcOffset;
        /// <summary>
        /// offset in destination array
        /// </summary>
        public int dstOffset;
        /// <summary>
        /// number of elements to copy
        /// </summary>
        public int elementCount;

        /// <summary>
        /// Copies elementCount elements starting at index 0 on both sides.
        /// </summary>
        public CopyDescription(int elementCount)
        {
            this.srcOffset = 0;
            this.dstOffset = 0;
            this.elementCount = elementCount;
        }
    }
}
