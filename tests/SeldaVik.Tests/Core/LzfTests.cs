/*
 * Checks the LZF codec: repetitive data must shrink and come back intact, random data must
 * round-trip, and an output buffer that is too small must make compression or decompression return
 * 0 instead of a length.
 */
using System;
using System.Text;
using SeldaVik.Core.IO.Compression;
using Xunit;

namespace SeldaVik.Tests.Core
{
    public class LzfTests
    {
        /// <summary>
        /// Compresses into a buffer twice the input size plus 16, so even incompressible input
        /// fits, then decompresses through pinned pointers and asserts that the full original
        /// length comes back.
        /// </summary>
        private static unsafe byte[] RoundTrip(byte[] data, out int compressedLength)
        {
            var codec = new LZF();
            // Random input can grow slightly when compressed, which is why the buffer is larger
            // than the input.
            var packed = new byte[data.Length * 2 + 16];
            compressedLength = codec.Compress(data, data.Length, packed, packed.Length);
            var unpacked = new byte[data.Length];
            fixed (byte* p = packed)
            fixed (byte* u = unpacked)
                Assert.Equal(data.Length, codec.DecompressUnsafe(p, compressedLength, u, unpacked.Length));
            return unpacked;
        }

        [Fact]
        public void RepeatsShrinkAndNoiseSurvivesRoundTrip()
        {
            var repeats = Encoding.ASCII.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("vertex-index-", 400)));
            Assert.Equal(repeats, RoundTrip(repeats, out var packedRepeats));
            // "vertex-index-" repeated 400 times is 5200 bytes, so the compressed form has to come
            // in under 520.
            Assert.True(packedRepeats < repeats.Length / 10);

            var noise = new byte[5000];
            // A fixed seed makes the noise, and any failure it causes, the same on every run.
            new Random(7).NextBytes(noise);
            Assert.Equal(noise, RoundTrip(noise, out _));
        }

        [Fact]
        public unsafe void OutputTooSmallGivesZero()
        {
            var codec = new LZF();
            var noise = new byte[100];
            new Random(1).NextBytes(noise);
            // 100 random bytes cannot fit into 50, and the codec reports this as a length of 0.
            Assert.Equal(0, codec.Compress(noise, noise.Length, new byte[50], 50));

            var packed = new byte[200];
            var length = codec.Compress(noise, noise.Length, packed, packed.Length);
            // Ten bytes are too few for the 100-byte result, so decompression also returns 0.
            var small = new byte[10];
            fixed (byte* p = packed)
            fixed (byte* s = small)
                Assert.Equal(0, codec.DecompressUnsafe(p, length, s, small.Length));
        }
    }
}
