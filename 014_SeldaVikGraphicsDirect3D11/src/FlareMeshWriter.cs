/*
 * Serializes a spread of GPU geometries into one byte array in the container format that
 * FlareMeshReader parses. For each geometry, WriteArrayCompressed calls GetMetadata to read counts
 * back from the GPU and decide which attributes to store. It then calls Write, which reads the
 * buffers back, generates normals, tangents or the bounding box as the options require, and packs
 * the raw payload, which is then optionally compressed. A first pass collects sizes and offsets; a
 * second pass writes the header, location table and records into an exactly sized array.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO.Compression;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Multimedia;
using SharpDX.IO;
using SharpDX.DXGI;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11
{
    public class FlareMeshWriter
    {
        /// <summary>
        /// Markers written into the header; they must equal the values FlareMeshReader compares
        /// against.
        /// </summary>
        public static readonly FourCC fcc = new FourCC("FLGE");
        public static readonly FourCC nocomp = new FourCC("UNCO");
        public static readonly FourCC snappy = new FourCC("SNPY");
        public static readonly FourCC lzf = new FourCC("LZFC");
        public enum Compressor
        {
            None,
            Lzf,
            Snappy
        }

        /// <summary>
        /// Per-attribute policy. Ignore drops the attribute, and UseExistingOrIgnore stores it only
        /// if the geometry has it. GenerateIfMissing stores existing data or computes it, and
        /// ForceGenerate always computes it. Texture coordinates are never generated, so for them
        /// any value other than Ignore means use the existing data.
        /// </summary>
        public enum AttributeGeneration
        {
            Ignore,
            UseExistingOrIgnore,
            GenerateIfMissing,
            ForceGenerate,
        }
        /// <summary>
        /// ForceBoundingGeneration recomputes the box from positions even when the geometry already
        /// has one; normalFlags is passed to normal generation.
        /// </summary>
        public struct MeshExportOptions
        {
            public Compressor compressor;
            public AttributeGeneration normals;
            public AttributeGeneration tangents;
            public AttributeGeneration texCoord;
            public MeshProcUtils.NormalsFlags normalFlags;
            public bool ForceBoundingGeneration;

        }


        /// <summary>
        /// Must keep the same field order and types as the reader's Header, since both sides copy
        /// it as a raw struct; the same applies to MeshLocation and MeshData.
        /// </summary>
        public struct Header
        {
            public FourCC Magic;
            public FourCC Compressor;
            public int MeshCount;
            public int MeshLocationTable;
        }
        public struct MeshLocation
        {
            public long Offset;
            public long Length;
        }
        /// <summary>
        /// BoundingBox is filled in by Write and Extra by the caller's tag before this struct is
        /// written in front of each payload.
        /// </summary>
        public struct MeshData
        {
            public int VertexCount;
            public int IndexCount;
            public int HasNormals;
            public int HasTexCoord;
            public int HasTangent;

            public BoundingBox BoundingBox;

            public Int3 Extra;
        }
        /// <summary>
        /// Decides the counts and attribute flags for one geometry; the vertex count comes back
        /// through a readback task. Example: a geometry with NORMAL but no TEXCOORD, with tangents
        /// set to ForceGenerate, gets HasNormals 1 and HasTexCoord 0, so HasTangent ends up 0.
        /// </summary>
        private static MeshData GetMetadata(Direct3D11GraphicsDevice graphicsDevice, Geometry geometry, MeshExportOptions exportOptions)
        {
            MeshData md = new MeshData();

            md.VertexCount = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read vertex count", (ctx) =>
            {
                return geometry.ReadVertexCountDebug(ctx);
            });

            var indexBufferView = geometry.IndexBufferView.Value;
            // An index count that lives in a GPU buffer is read back from the dispatch buffer at
            // IndexCountLocation; otherwise the count stored in the view is used.
            if (indexBufferView.IndicesView.IsInGpuBuffer)
            {
                md.IndexCount = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Index count", (ctx) =>
                {
                    return ctx.ReadbackPipeline.ReadScalarDebug<int>(geometry.IndexBufferView.Value.IndicesView.DispatchBuffer, geometry.IndexBufferView.Value.IndicesView.IndexCountLocation);
                });
            }
            else
                md.IndexCount = geometry.IndexBufferView.Value.IndicesView.IndexCount;

            if (!geometry.TryGetReadView("TEXCOORD", out _) || exportOptions.texCoord == AttributeGeneration.Ignore)
                md.HasTexCoord = 0;
            else
                md.HasTexCoord = 1;

            if (geometry.TryGetReadView("NORMAL", out _))
                md.HasNormals = 1;
            else
                md.HasNormals = 0;

            // The generation policies set the flag even when NORMAL is missing, and Write then
            // computes the normals; UseExistingOrIgnore keeps the flag from the lookup above.
            if (exportOptions.normals == AttributeGeneration.Ignore)
                md.HasNormals = 0;
            else if (exportOptions.normals == AttributeGeneration.ForceGenerate || exportOptions.normals == AttributeGeneration.GenerateIfMissing)
                md.HasNormals = 1;

            if (geometry.TryGetReadView("TANGENT", out _))
                md.HasTangent = 1;
            else
                md.HasTangent = 0;

            if (exportOptions.tangents == AttributeGeneration.Ignore)
                md.HasTangent = 0;
            else if (exportOptions.tangents == AttributeGeneration.ForceGenerate || exportOptions.tangents == AttributeGeneration.GenerateIfMissing)
                md.HasTangent = 1;

            // The tangent frame is computed from normals and texture coordinates, so tangents are
            // dropped when either of them is not stored.
            if (md.HasNormals == 0 || md.HasTexCoord == 0)
                md.HasTangent = 0;

            return md;
        }


        /// <summary>
        /// Gives the MeshData size plus the payload size. Write sizes its payload array with this
        /// value, so the array ends in MeshData-sized zero bytes after the attributes, and those
        /// bytes are stored or compressed as well.
        /// </summary>
        private static int CalculateMeshSize(MeshData meshData)
        {
            int size = Utilities.SizeOf<MeshData>();
            size += meshData.IndexCount * 4;//Indices
            size += meshData.VertexCount * 12;//Positions
            if (meshData.HasNormals != 0)
                size += meshData.VertexCount * 12;//normals
            if (meshData.HasTexCoord != 0)
                size += meshData.VertexCount * 8;//textCoords
            if (meshData.HasTangent != 0)
            {
                size += meshData.VertexCount * 12;//tangent
                size += meshData.VertexCount * 12;//bitangent
            }
            return size;
        }
        /// <summary>
        /// Returns the complete file. Two passes are needed because a record's length is known only
        /// after its payload has been built and compressed, and the table in front of the records
        /// holds those lengths.
        /// </summary>
        public static unsafe byte[] WriteArrayCompressed(Direct3D11GraphicsDevice graphicsDevice, Spread<Geometry> geometry, Spread<Int3> tag, MeshExportOptions exportOptions)
        {
            int totalSize = Utilities.SizeOf<Header>();
            var meshCount = geometry.SliceCount;
            totalSize += Utilities.SizeOf<MeshLocation>() * meshCount;


            var mloc = new MeshLocation[meshCount];
            var data = new MeshData[meshCount];
            var meshes = new byte[meshCount][];


            // Records start right after the header and the table; with two meshes, the first
            // offset is SizeOf<Header>() + 2 * 16.
            long offset = totalSize;
            for (int i = 0; i < meshCount; i++)
            {
                data[i] = GetMetadata(graphicsDevice, geometry[i], exportOptions);
                data[i].Extra = tag[i];
                var meshSize = CalculateMeshSize(data[i]);

                // Write fills data[i].BoundingBox through ref, so data[i] is written to the output
                // only after this call.
                meshes[i] = Write(graphicsDevice, geometry[i], ref data[i], exportOptions);

                if (exportOptions.compressor == Compressor.Lzf)
                {
                    LZF codec = new LZF();

                    // The LZF output buffer is twice the input size. Compress returns the number
                    // of bytes actually used, and only that many are copied later.
                    byte[] lzfOut = new byte[meshSize * 2];
                    mloc[i].Length = codec.Compress(meshes[i], meshSize, lzfOut, meshSize * 2);
                    meshes[i] = lzfOut;
                }
                else if (exportOptions.compressor == Compressor.Snappy)
                {
                    // The header records the Snappy marker, so the reader decompresses it.
                    SnappyCodec.GetMaximumCompressedLength(meshSize);
                    var buff = SnappyCodec.Compress(meshes[i], 0, meshSize);
                    meshes[i] = buff;

                    mloc[i].Length = buff.Length;
                }
                else
                {
                    mloc[i].Length = meshes[i].Length;
                }
                // Length covers the MeshData block plus the stored payload, matching what the
                // reader subtracts to find the payload size.
                mloc[i].Length += Utilities.SizeOf<MeshData>();
                mloc[i].Offset = offset;
                offset += (int)mloc[i].Length;
                totalSize += (int)mloc[i].Length;
            }

            var ret = new byte[totalSize];
            fixed (byte* p = &ret[0])
            {
                var dataStream = new DataStream(new System.IntPtr(p), totalSize, true, true);





                Header head;
                head.Magic = fcc;
                // Maps the enum to the marker the reader checks; None is stored as the
                // uncompressed marker.
                head.Compressor = exportOptions.compressor == Compressor.Lzf ? lzf : exportOptions.compressor == Compressor.Snappy ? snappy : nocomp;
                head.MeshCount = meshCount;
                // The table sits directly after the header, which is where the offsets from the
                // first pass assume it is.
                head.MeshLocationTable = Utilities.SizeOf<Header>();
                dataStream.Write(head);
                // Skipped for zero meshes, where the table is empty.
                if (mloc.Length > 0)
                    dataStream.WriteRange(mloc);
                for (int i = 0; i < meshCount; i++)
                {
                    dataStream.Write(data[i]);
                    // Copies exactly the stored payload length, which for LZF is shorter than the
                    // buffer.
                    dataStream.Write(meshes[i], 0, (int)mloc[i].Length - Utilities.SizeOf<MeshData>());
                }

            }
            return ret;
        }
        /// <summary>
        /// Builds one mesh's payload in the order indices, positions, normals, texture coordinates,
        /// tangents, binormals, taking only the first IndexCount or VertexCount elements of each
        /// read-back array. It also sets md.BoundingBox, so it must run before md is serialized.
        /// </summary>
        private static unsafe byte[] Write(Direct3D11GraphicsDevice graphicsDevice, Geometry geometry, ref MeshData md, MeshExportOptions exportOptions)
        {
            var meshSize = CalculateMeshSize(md);

            RawBufferReadView positionView;
            RawBufferReadView normalView;
            RawBufferReadView texcoordView;
            RawBufferReadView tangentView;
            RawBufferReadView binormalView;

            geometry.TryGetReadView("POSITION", out positionView);
            geometry.TryGetReadView("NORMAL", out normalView);
            geometry.TryGetReadView("TEXCOORD", out texcoordView);
            geometry.TryGetReadView("TANGENT", out tangentView);
            geometry.TryGetReadView("BINORMAL", out binormalView);


            // Positions are read first because a generated bounding box is built from them.
            var positions = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Position", (ctx) =>
            {
                return ctx.ReadbackPipeline.ReadBufferDebug<Vector3>(positionView.ParentBuffer);
            });

            // Example: with ForceBoundingGeneration false, an existing box is copied; otherwise
            // the box spans the first VertexCount positions.
            if (geometry.BoundingBox != null && !exportOptions.ForceBoundingGeneration)
                md.BoundingBox = geometry.BoundingBox.Value;
            else
                BoundsBuilders.BoundingBoxFromPoints(positions, 0, md.VertexCount, out md.BoundingBox);



            var ret = new byte[meshSize];
            fixed (byte* p = &ret[0])
            {
                var dataStream = new DataStream(new System.IntPtr(p), meshSize, true, true);


                int[] indices = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Indices", (ctx) =>
                {
                    return ctx.ReadbackPipeline.ReadBufferDebug<int>(geometry.IndexBufferView.Value.Buffer);
                });

                dataStream.WriteRange(indices, 0, md.IndexCount);
                dataStream.WriteRange(positions, 0, md.VertexCount);



                Vector3[] normals = null;
                if (md.HasNormals != 0)
                {
                    // Stored normals are read back only under the two use-existing policies and
                    // only when the view exists. ForceGenerate, or GenerateIfMissing without a
                    // NORMAL view, computes them from the indices and positions instead.
                    if ((exportOptions.normals == AttributeGeneration.UseExistingOrIgnore || exportOptions.normals == AttributeGeneration.GenerateIfMissing) && normalView != null)
                    {
                        normals = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Normals", (ctx) =>
                        {
                            return ctx.ReadbackPipeline.ReadBufferDebug<Vector3>(normalView.ParentBuffer);
                        });
                    }
                    else
                    {
                        normals = new Vector3[md.VertexCount];
                        fixed (int* indicesPtr = indices)
                        fixed (Vector3* positionsPtr = positions)
                        fixed (Vector3* normalsPtr = normals)
                        {
                            // The three arrays are pinned so that their addresses stay fixed
                            // during the native call; normalFlags is passed as an int.
                            MeshProcUtils.ComputeNormals((System.IntPtr)indicesPtr, md.IndexCount, (System.IntPtr)positionsPtr, (int)exportOptions.normalFlags, (System.IntPtr)normalsPtr);
                        }
                    }



                    dataStream.WriteRange(normals, 0, md.VertexCount);
                }

                Vector2[] texCoords = null;
                if (md.HasTexCoord != 0)
                {
                    texCoords = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Texture Coordinates", (ctx) =>
                    {
                        return ctx.ReadbackPipeline.ReadBufferDebug<Vector2>(texcoordView.ParentBuffer);
                    });
                    dataStream.WriteRange(texCoords, 0, md.VertexCount);
                }

                if (md.HasTangent != 0)
                {
                    Vector3[] tangents, binormals;
                    // Existing tangents are reused only when both the TANGENT and BINORMAL views
                    // exist; otherwise both are generated.
                    if ((exportOptions.tangents == AttributeGeneration.UseExistingOrIgnore || exportOptions.tangents == AttributeGeneration.GenerateIfMissing) && tangentView != null && binormalView != null)
                    {
                        tangents = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Tangents", (ctx) =>
                        {
                            return ctx.ReadbackPipeline.ReadBufferDebug<Vector3>(tangentView.ParentBuffer);
                        });

                        binormals = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Binormals", (ctx) =>
                        {
                            return ctx.ReadbackPipeline.ReadBufferDebug<Vector3>(binormalView.ParentBuffer);
                        });
                    }
                    else
                    {
                        tangents = new Vector3[md.VertexCount];
                        binormals = new Vector3[md.VertexCount];
                        fixed (int* indicesPtr = indices)
                        fixed (Vector3* positionsPtr = positions)
                        fixed (Vector3* normalsPtr = normals)
                        fixed (Vector2* texCoordsPtr = texCoords)
                        fixed (Vector3* tangentsPtr = tangents)
                        fixed (Vector3* binormalsPtr = binormals)
                        {
                            // The triangle count is IndexCount / 3, so 300 indices give 100
                            // triangles. normals and texCoords are non-null here because
                            // GetMetadata clears HasTangent unless both are stored.
                            MeshProcUtils.ComputeTangentFrame((System.IntPtr)indicesPtr, md.IndexCount / 3, (System.IntPtr)positionsPtr, (System.IntPtr)normalsPtr, (System.IntPtr)texCoordsPtr, tangents.Length, (System.IntPtr)tangentsPtr, (System.IntPtr)binormalsPtr);
                        }
                    }

                    dataStream.WriteRange(tangents, 0, md.VertexCount);
                    dataStream.WriteRange(binormals, 0, md.VertexCount);
                }
            }
            return ret;
        }
    }
}
