using System;
using System.Linq;
using SeldaVik.Core.IO.Compression;
using Xunit;

namespace SeldaVik.Tests.Core
{
    public class LzfTests
    {
        static unsafe int Decompress(byte[] packed, int length, byte[] output)
        {
            fixed (byte* input = packed)
            fixed (byte* outputPtr = output)
                return new LZF().DecompressUnsafe(input, length, outputPtr, output.Length);
        }

        [Fact]
        public void RepetitiveDataShrinksAndComesBackUnchanged()
        {
            // Long runs need the extra length byte; the random tail needs full literal runs.
            var random = new Random(3);
            var data = Enumerable.Repeat((byte)7, 600)
                .Concat(Enumerable.Range(0, 900).Select(i => (byte)(i % 13)))
                .Concat(Enumerable.Range(0, 100).Select(i => (byte)random.Next(256))).ToArray();
            var packed = new byte[data.Length * 2];

            int length = new LZF().Compress(data, data.Length, packed, packed.Length);
            var unpacked = new byte[data.Length];

            Assert.InRange(length, 1, data.Length / 2);
            Assert.Equal(data.Length, Decompress(packed, length, unpacked));
            Assert.Equal(data, unpacked);
        }

        [Fact]
        public void TooSmallOutputGivesZero()
        {
            var data = Enumerable.Range(0, 64).Select(i => (byte)(i * 37)).ToArray();
            var packed = new byte[data.Length * 2];
            int length = new LZF().Compress(data, data.Length, packed, packed.Length);

            Assert.Equal(0, new LZF().Compress(data, data.Length, new byte[16], 16));
            Assert.Equal(0, Decompress(packed, length, new byte[data.Length - 1]));
        }
    }
}
