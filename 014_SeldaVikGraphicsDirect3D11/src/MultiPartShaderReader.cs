using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11 {
  /// <summary>
  /// Loads and packs multiple binary chunks into one.
  /// Started with variable integer which determines the amount of chuns steored within sharder file.
  /// The is size of each chunk, followed by a stream of chuns
  /// </summary>
	public class MultiPartShaderReader {
    /// <summary>
    /// Compiles and packs multiple shader byte codes into one array
    /// </summary>
    /// <param name="data">Array of shader byte codes</param>
    /// <returns>Array, containing shader byte codes</returns>
    public unsafe static byte[] Combine(params byte[][] data) {
      // Layout: an int count, then one int length per chunk, then the chunk bytes in order. Two
      // chunks of 10 and 20 bytes give 4 + 2*4 + 30 = 42 bytes.
      int size = sizeof(int);

      size += data.Length * sizeof(int);

      for (int i = 0; i < data.Length; i++) {
        size += data[i].Length;
      }

      var result = new byte[size];
      // Taking the address of result[0] requires at least one byte, which the leading count always
      // supplies, even when no chunks are given.
      fixed (byte* buffer = &result[0]) {
        var stream = new DataStream((System.IntPtr)buffer, size, true, true);

        stream.Write(data.Length);


        for (int i = 0; i < data.Length; i++) {
          stream.Write(data[i].Length);
        }

        for (int i = 0; i < data.Length; i++) {
          stream.Write(data[i], 0, data[i].Length);
        }

      }

      return result;
    }

    /// <summary>
    /// Splits and returns shader byte codes from an array
    /// </summary>
    /// <param name="data">Array, containing shader byte codes</param>
    /// <returns>Array of shader byte codes</returns>
    public unsafe static List<byte[]> Split(byte[] data) {
      List<byte[]> result = new List<byte[]>();

      // The input must follow the layout written by Combine. An empty array fails when its first
      // element is read.
      fixed (byte* buffer = &data[0]) {
        var stream = new DataStream((System.IntPtr)buffer, data.Length, true, true);

        int count = stream.Read<int>();


        var chunkSizes = new List<int>();

        // All sizes are read before any chunk, matching the order in which Combine writes them.
        for (int i = 0; i < count; i++) {
          chunkSizes.Add(stream.Read<int>());
        }

        for (int i = 0; i < count; i++) {
          var shaderByteCode = new byte[chunkSizes[i]];
          stream.Read(shaderByteCode, 0, chunkSizes[i]);

          result.Add(shaderByteCode);
        }

      }

      return result;
    }
  }
}
