/*
 * Exports a unit box with FlareMeshWriter and reads it back with FlareMeshReader. For each
 * compressor it checks the marker in the file, the tag carried with the geometry, and the vertex
 * and index counts. It also writes the box as OBJ text under a comma-decimal culture. A third test
 * exports a box with position, normal, texture and tangent streams and expects five streams back.
 * CreateBox builds the position-only box that the first two tests share.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Multimedia;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// A box exported as a mesh file with each compressor carries that compressor's marker
    /// and reads back through FlareMeshReader with the box's vertex and index counts.
    /// </summary>
    public class FlareMeshWriterTests
    {
        /// <summary>
        /// Each row pairs a compressor with the four-character marker the file must hold at byte
        /// offset 4.
        /// </summary>
        [Theory]
        [InlineData(FlareMeshWriter.Compressor.None, "UNCO")]
        [InlineData(FlareMeshWriter.Compressor.Lzf, "LZFC")]
        [InlineData(FlareMeshWriter.Compressor.Snappy, "SNPY")]
        public void ABoxExportedWithEachCompressorReadsBack(FlareMeshWriter.Compressor compressor, string marker)
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var box = CreateBox(device);

            // One geometry and one tag go in, and each Spread's count of 1 matches its single
            // array element; the tag (1, 2, 3) must come back unchanged from the reader.
            var file = FlareMeshWriter.WriteArrayCompressed(device, new Spread<Geometry>(new[] { box }, 1), new Spread<Int3>(new[] { new Int3(1, 2, 3) }, 1),
                new FlareMeshWriter.MeshExportOptions { compressor = compressor });
            // BitConverter reads bytes 4 to 7 as a little-endian Int32, so FourCC can compare it
            // with the marker built from the expected string.
            Assert.Equal(new FourCC(marker), new FourCC(BitConverter.ToInt32(file, 4)));

            var output = new Spread<Geometry>();
            var tags = new Spread<Int3>();
            var toDispose = new Spread<IDisposable>();
            // The reader fills the three empty spreads passed in: geometries, their tags and
            // disposables.
            FlareMeshReader.Load(device, file, output, tags, toDispose);

            Assert.Equal(1, output.SliceCount);
            Assert.Equal(new Int3(1, 2, 3), tags[0]);
            // Eight vertices are the box's eight corners.
            Assert.Equal(8, output[0].ReadVertexCountDebug(device.GraphicsContext));
            // 36 indices are six faces of two triangles each, at three indices per triangle.
            Assert.Equal(36, output[0].IndexBufferView.Value.IndicesView.IndexCount);
        }

        [Fact]
        public void ABoxExportedAsObjUnderACommaCultureKeepsPointDecimals()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            // A GUID in "N" form (32 hex digits, no hyphens) gives each run its own file name in
            // the temp folder.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seldavik-box-" + Guid.NewGuid().ToString("N") + ".obj");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so -0.5 would appear as "-0,5" if the exporter
            // followed the current culture; the old culture is saved first and restored in
            // finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(new SeldaVik.Library.Graphics.Direct3D11.ExportObj(device).ObjExporter(path, CreateBox(device)));
                var lines = System.IO.File.ReadAllLines(path);
                // Corner 0 has all three bits clear, so it lies at (-0.5, -0.5, -0.5) and is
                // written first.
                Assert.Equal("v -0.5 -0.5 -0.5", lines[0]);
                Assert.Equal(8, Array.FindAll(lines, l => l.StartsWith("v ")).Length);
                // The 36 indices make 12 triangles, one "f " line each.
                Assert.Equal(12, Array.FindAll(lines, l => l.StartsWith("f ")).Length);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// A box whose layout has normals, texture coordinates and tangents but no binormals exports
        /// with its tangent frame built, and reads back with both of its streams.
        /// </summary>
        [Fact]
        public unsafe void ABoxWithTangentsButNoBinormalsExportsATangentFrame()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var corners = new Vector3[8];
            var normals = new Vector3[8];
            var texCoords = new Vector2[8];
            var tangents = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks x, bit 1 picks y and bit 2 picks z, each mapped from 0 or 1 to
                // -0.5 or 0.5; for example, i = 6 (binary 110) gives (-0.5, 0.5, 0.5).
                corners[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                // Each normal points from the centre through its corner, so every component is
                // plus or minus 1/√3, about 0.577.
                normals[i] = Vector3.Normalize(corners[i]);
                // Shifting x and y by 0.5 maps them from -0.5..0.5 into the 0..1 texture range.
                texCoords[i] = new Vector2(corners[i].X + 0.5f, corners[i].Y + 0.5f);
                tangents[i] = Vector3.UnitX;
            }
            // Same 36 indices as CreateBox: 12 triangles, two per face.
            var indices = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            var nativeDevice = (SharpDX.Direct3D11.Device)device;
            var tracker = device.ResourceFactory.ResourceTracker;
            Geometry box;
            // The arrays stay pinned only while the buffers are created from their addresses.
            fixed (Vector3* p = corners) fixed (Vector3* n = normals) fixed (Vector2* t = texCoords) fixed (Vector3* g = tangents) fixed (int* triangles = indices)
            {
                // Every element has offset 0 and its own input slot, 0 to 3, which matches the
                // order of the four vertex buffers below; no binormal element is declared.
                var layout = GeometryLayout.AsCustom(new[]
                {
                    new SharpDX.Direct3D11.InputElement("POSITION", 0, SharpDX.DXGI.Format.R32G32B32_Float, 0, 0),
                    new SharpDX.Direct3D11.InputElement("NORMAL", 0, SharpDX.DXGI.Format.R32G32B32_Float, 0, 1),
                    new SharpDX.Direct3D11.InputElement("TEXCOORD", 0, SharpDX.DXGI.Format.R32G32_Float, 0, 2),
                    new SharpDX.Direct3D11.InputElement("TANGENT", 0, SharpDX.DXGI.Format.R32G32B32_Float, 0, 3)
                });
                // Strides are 12 bytes for three floats and 8 bytes for two, with 8 vertices in
                // every buffer.
                box = new Geometry(SharpDX.Direct3D.PrimitiveTopology.TriangleList, layout, device.GeometryBindingCache.GetBindingId(layout),
                    new ImmutableIndexBuffer(nativeDevice, tracker, (IntPtr)triangles, 36, true, true), new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f)),
                    new ImmutableVertexBuffer(nativeDevice, tracker, (IntPtr)p, 12, 8, true), new ImmutableVertexBuffer(nativeDevice, tracker, (IntPtr)n, 12, 8, true),
                    new ImmutableVertexBuffer(nativeDevice, tracker, (IntPtr)t, 8, 8, true), new ImmutableVertexBuffer(nativeDevice, tracker, (IntPtr)g, 12, 8, true));
            }
            // The same setting goes to normals, texture coordinates and tangents; the binormal
            // option keeps its MeshExportOptions default.
            var existing = FlareMeshWriter.AttributeGeneration.UseExistingOrIgnore;

            var file = FlareMeshWriter.WriteArrayCompressed(device, new Spread<Geometry>(new[] { box }, 1), new Spread<Int3>(new[] { new Int3() }, 1),
                new FlareMeshWriter.MeshExportOptions { normals = existing, texCoord = existing, tangents = existing });
            var output = new Spread<Geometry>();
            FlareMeshReader.Load(device, file, output, new Spread<Int3>(), new Spread<IDisposable>());

            // Position, normal, texture coordinate, tangent and binormal streams.
            Assert.Equal(5, output[0].VertexBuffers.Length);
        }

        /// <summary>
        /// The unit box's corners and triangles in buffers with raw views, which the writer reads back.
        /// </summary>
        private static unsafe Geometry CreateBox(Direct3D11GraphicsDevice device)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            var indices = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            var nativeDevice = (SharpDX.Direct3D11.Device)device;
            var tracker = device.ResourceFactory.ResourceTracker;
            fixed (Vector3* positions = corners)
            fixed (int* triangles = indices)
            {
                var positionBuffer = new ImmutableVertexBuffer(nativeDevice, tracker, (IntPtr)positions, 12, 8, true);
                var indexBuffer = new ImmutableIndexBuffer(nativeDevice, tracker, (IntPtr)triangles, 36, true, true);
                // The preset layout is paired with the single position buffer passed to the
                // Geometry below.
                var layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3);
                // The bounds span -0.5 to 0.5 on each axis, the same range the corners cover.
                return new Geometry(SharpDX.Direct3D.PrimitiveTopology.TriangleList, layout, device.GeometryBindingCache.GetBindingId(layout),
                    indexBuffer, new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f)), (VertexBufferReadView)positionBuffer);
            }
        }
    }
}
