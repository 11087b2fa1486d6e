using System;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using Xunit;
using MeshData = SeldaVik.Graphics.Direct3D11.FlareMeshReader.MeshData;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Meshes loaded from a mesh file come back with the preset of their streams, and each
    /// geometry answers for the normals and texcoords it was given (and only those).
    /// </summary>
    public class FlareMeshReaderTests
    {
        [Fact]
        public void EachPresetTheReaderMakesFindsItsStreams()
        {
            // Position and normal; with texcoords; with texcoords and a tangent frame.
            var meshes = new[] { new MeshData { HasNormals = 1 }, new MeshData { HasNormals = 1, HasTexCoord = 1 },
                new MeshData { HasNormals = 1, HasTexCoord = 1, HasTangent = 1 } };
            int headerSize = Utilities.SizeOf<FlareMeshReader.Header>(), locationSize = Utilities.SizeOf<FlareMeshReader.MeshLocation>();
            using (var file = new DataStream(4096, true, true))
            {
                file.Write(new FlareMeshReader.Header { Magic = FlareMeshReader.fcc, Compressor = FlareMeshReader.nocomp, MeshCount = 3, MeshLocationTable = headerSize });
                long offset = headerSize + 3 * locationSize;
                for (int i = 0; i < 3; i++)
                {
                    meshes[i].VertexCount = meshes[i].IndexCount = 3;
                    // indices, positions, normals, then texcoords and a tangent and binormal
                    long length = Utilities.SizeOf<MeshData>() + 12 + 36 + 36 + 24 * meshes[i].HasTexCoord + 72 * meshes[i].HasTangent;
                    file.Position = headerSize + i * locationSize;
                    file.Write(new FlareMeshReader.MeshLocation { Offset = offset, Length = length });
                    file.Position = offset;
                    file.Write(meshes[i]);
                    file.WriteRange(new[] { 0, 1, 2 }, 0, 3);
                    offset += length;
                }
                file.Position = 0;
                var data = file.ReadRange<byte>((int)offset);

                var graphicsDevice = Direct3D11DeviceReadbackTests.CreateDevice();
                var output = new Spread<Geometry>();
                var toDispose = new Spread<IDisposable>();
                FlareMeshReader.Load(graphicsDevice, data, output, new Spread<Int3>(), toDispose);

                for (int i = 0; i < 3; i++)
                {
                    Assert.True(output[i].TryGetReadView("POSITION", out _));
                    Assert.True(output[i].TryGetReadView("NORMAL", out _));
                    Assert.Equal(meshes[i].HasTexCoord != 0, output[i].TryGetReadView("TEXCOORD", out _));
                    toDispose[i].Dispose();
                }
            }
        }
    }
}
