using System;
using Snappier;

namespace SeldaVik.Core.IO.Compression
{
    /// <summary>
    /// Snappy block compression of a byte range, through the Snappier package.
    /// </summary>
    public static class SnappyCodec
    {
        /// <summary>
        /// The largest size the compressed form of length bytes can take.
        /// </summary>
        public static int GetMaximumCompressedLength(int length)
        {
            return Snappy.GetMaxCompressedLength(length);
        }

        /// <summary>
        /// Compresses length bytes of input from offset into a new array of the compressed size.
        /// </summary>
        public static byte[] Compress(byte[] input, int offset, int length)
        {
            return Snappy.CompressToArray(new ReadOnlySpan<byte>(input, offset, length));
        }

        /// <summary>
        /// Decompresses inputLength bytes at input into the output buffer of outputCapacity bytes;
        /// returns the decompressed size.
        /// </summary>
        public static unsafe int DecompressUnsafe(byte* input, int inputLength, byte* output, int outputCapacity)
        {
            return Snappy.Decompress(new ReadOnlySpan<byte>(input, inputLength), new Span<byte>(output, outputCapacity));
        }
    }
}
