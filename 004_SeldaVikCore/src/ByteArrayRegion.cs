/*
 * Describes a slice of a byte array by buffer, start offset and length, with no bounds checking.
 */
namespace SeldaVik.Core
{
    public struct ByteArrayRegion
    {
        public byte[] Data;

        public int Offset;

        public int Length;

        /// <summary>
        /// Covers the whole array; a null array throws NullReferenceException when Length is read.
        /// </summary>
        public ByteArrayRegion(byte[] data)
        {
            Data = data;
            Offset = 0;
            Length = data.Length;
        }

        public ByteArrayRegion(byte[] data, int offset, int length)
        {
            this.Data = data;
            this.Offset = offset;
            this.Length = length;
        }
    }
}
