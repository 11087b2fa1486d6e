/*
 * Parses a packed mesh container held in a byte array and turns each mesh record into GPU
 * geometry. The public Load checks the header and the location table. For every table entry it
 * moves to the record and calls the private Load, which reads the per-mesh metadata, decompresses
 * the payload when the header names LZF or Snappy, and slices the payload into an index buffer and
 * one vertex buffer per attribute. The results go into three parallel spreads, resized to the mesh
 * count: the geometry, its tag, and a disposable that releases its buffers.
 */
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.IO;
using SharpDX.DXGI;
using SharpDX.Multimedia;
using System;
using System.Collections.Generic;
using SeldaVik.Core.IO.Compression;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SharpDX.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class FlareMeshReader
    {
        /// <summary>
        /// Magic and compressor markers compared against the header; FlareMeshWriter writes the
        /// same values.
        /// </summary>
        public static readonly FourCC fcc = new FourCC("FLGE");
        public static readonly FourCC nocomp = new FourCC("UNCO");
        public static readonly FourCC snappy = new FourCC("SNPY");
        public static readonly FourCC lzf = new FourCC("LZFC");

        /// <summary>
        /// One shared LZF instance used for every decompression in this class.
        /// </summary>
        public static readonly LZF lzfCodec = new LZF();
        /// <summary>
        /// File header read as a raw struct from the start of the array; MeshLocationTable is the
        /// byte offset of MeshCount consecutive MeshLocation entries.
        /// </summary>
        public struct Header
        {
            public FourCC Magic;
            public FourCC Compressor;
            public int MeshCount;
            public int MeshLocationTable;
        }
        /// <summary>
        /// Locates one mesh record: Offset is its absolute byte position, and Length covers the
        /// MeshData block plus the stored payload, which may be compressed.
        /// </summary>
        public struct MeshLocation
        {
            public long Offset;
            public long Length;
        }
        /// <summary>
        /// Per-mesh metadata stored at the start of each record. Any non-zero Has* value means the
        /// attribute is present; Extra is returned to the caller as the mesh tag.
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
        /// Returns the MeshData size plus the uncompressed payload size, computed with int
        /// arithmetic, and serves as the capacity of the decompression buffer. Example: 300 indices
        /// and 100 vertices with normals and texture coordinates give SizeOf&lt;MeshData&gt;() +
        /// 1200 + 1200 + 1200 + 800. Callers must first make sure the total fits in an int, as the
        /// compressed path in Load does.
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
        /// Computes the same payload sum as CalculateMeshSize without the MeshData block, using
        /// long so that counts read from the file cannot overflow before the bounds checks use
        /// them. Tangent and binormal are counted together as 24 bytes per vertex.
        /// </summary>
        private static long CalculateContentSize(MeshData meshData)
        {
            long size = (long)meshData.IndexCount * 4;
            size += (long)meshData.VertexCount * 12;
            if (meshData.HasNormals != 0)
                size += (long)meshData.VertexCount * 12;
            if (meshData.HasTexCoord != 0)
                size += (long)meshData.VertexCount * 8;
            if (meshData.HasTangent != 0)
                size += (long)meshData.VertexCount * 24;
            return size;
        }


        /// <summary>
        /// Fills output, outputTag and toDispose with one slice per mesh; the caller disposes each
        /// toDispose entry to release that mesh's buffers. Throws ArgumentException for null or
        /// too-short data, and for any header, table entry or record that falls outside the array.
        /// </summary>
        public static unsafe void Load(Direct3D11GraphicsDevice graphicsDevice, byte[] data, Spread<Geometry> output, Spread<Int3> outputTag, Spread<IDisposable> toDispose)
        {
            // Checking the length first also guarantees that data[0] exists for the fixed
            // statement below.
            if (data == null || data.Length < Utilities.SizeOf<Header>())
                throw new ArgumentException("Invalid file");

            // The array stays pinned for the whole loop because uncompressed payloads are read in
            // place through the stream's pointer while their buffers are created.
            fixed (byte* p = &data[0])
            {
                var dataStream = new DataStream(new IntPtr(p), data.Length, true, true);
                var head = dataStream.Read<Header>();
                if (head.Magic != fcc)
                    throw new ArgumentException("Invalid file");
                // The table end is computed in long so that a large count or offset cannot wrap.
                // Example: a table at offset 16 with three 16-byte entries ends at 64, so data
                // must be at least 64 bytes long.
                if (head.MeshCount < 0 || head.MeshLocationTable < 0
                    || (long)head.MeshLocationTable + (long)head.MeshCount * Utilities.SizeOf<MeshLocation>() > data.Length)
                    throw new ArgumentException("Invalid file");

                // The spreads are resized before the loop so that each slice can be assigned by
                // index; if an exception occurs part-way, the earlier slices keep what was already
                // loaded.
                output.SliceCount = head.MeshCount;
                outputTag.SliceCount = head.MeshCount;
                toDispose.SliceCount = head.MeshCount;
                for (int i = 0; i < head.MeshCount; i++)
                {
                    // Each entry is read from its computed position because the previous iteration
                    // moved the stream into a mesh record.
                    dataStream.Position = head.MeshLocationTable + i * Utilities.SizeOf<MeshLocation>();
                    var loc = dataStream.Read<MeshLocation>();
                    // Written as Offset > data.Length - Length so that Offset + Length cannot
                    // overflow. With a 1000-byte file and a 200-byte record, offsets above 800 are
                    // rejected. Length must also be large enough to hold the MeshData block.
                    if (loc.Offset < 0 || loc.Length < Utilities.SizeOf<MeshData>() || loc.Offset > data.Length - loc.Length)
                        throw new ArgumentException("Invalid file");
                    // Leaves the stream at the record start, which the private Load expects.
                    dataStream.Position = loc.Offset;
                    Int3 tag;
                    IDisposable dispose;

                    output[i] = Load(graphicsDevice, dataStream, loc, head, out tag, out dispose);
                    outputTag[i] = tag;
                    toDispose[i] = dispose;
                }
            }
        }

        /// <summary>
        /// Reads MeshData at the current stream position and builds buffers from the payload that
        /// follows it. It returns the geometry and, through out parameters, the record's Extra
        /// value and a disposable for the buffers.
        /// </summary>
        private static unsafe Geometry Load(Direct3D11GraphicsDevice graphicsDevice, DataStream dataStream, MeshLocation loc, Header head, out Int3 tag, out IDisposable dispose)
        {
            MeshData data = dataStream.Read<MeshData>();
            if (data.VertexCount < 0 || data.IndexCount < 0)
                throw new ArgumentException("Invalid file");

            long contentSize = CalculateContentSize(data);
            // For compressed records the stored length says nothing about the unpacked size, so
            // the check only keeps CalculateMeshSize and its casts within int range. An
            // uncompressed record must hold the whole payload after its MeshData block.
            if (head.Compressor == lzf || head.Compressor == snappy)
            {
                if (contentSize + Utilities.SizeOf<MeshData>() > int.MaxValue)
                    throw new ArgumentException("Invalid file");
            }
            else if (contentSize > loc.Length - Utilities.SizeOf<MeshData>())
            {
                throw new ArgumentException("Invalid file");
            }
            tag = data.Extra;

            // Uncompressed payloads are read straight from the pinned input; compressed ones are
            // unpacked into a temporary heap block, and dataPtr is redirected to that block.
            var dataPtr = dataStream.PositionPointer;
            HeapMemory uncompressedHeap = null;

            if (head.Compressor == lzf)
            {
                // The compressed input length is the record length minus the MeshData block; the
                // output capacity is CalculateMeshSize, which is larger than the payload by the
                // size of MeshData.
                uncompressedHeap = new HeapMemory(CalculateMeshSize(data));
                lzfCodec.DecompressUnsafe((byte*)dataPtr, (int)loc.Length - Utilities.SizeOf<MeshData>(), (byte*)uncompressedHeap.DataPointer, uncompressedHeap.Capacity);
                dataPtr = uncompressedHeap.DataPointer;
            }
            else if (head.Compressor == snappy)
            {
                uncompressedHeap = new HeapMemory(CalculateMeshSize(data));
                SnappyCodec.DecompressUnsafe((byte*)dataPtr, (int)loc.Length - Utilities.SizeOf<MeshData>(), (byte*)uncompressedHeap.DataPointer, uncompressedHeap.Capacity);
                dataPtr = uncompressedHeap.DataPointer;
            }


            ImmutableVertexBuffer positionBuffer;
            ImmutableIndexBuffer indexBuffer;
            ImmutableVertexBuffer normalBuffer = null;
            ImmutableVertexBuffer texCoordBuffer = null;
            ImmutableVertexBuffer tangentBuffer = null;
            ImmutableVertexBuffer binormBuffer = null;

            // Buffers are added in the same order in which input elements receive slot indices
            // below, so a buffer's position in the list equals its input slot.
            var buffers = new List<VertexBufferReadView>();

            // Each index takes 4 bytes, so the pointer advances by IndexCount * 4 to reach the
            // positions.
            indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(dataPtr, data.IndexCount, true);
            dataPtr = dataPtr + data.IndexCount * 4;

            positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, data.VertexCount, dataPtr);
            dataPtr = dataPtr + data.VertexCount * 12;
            buffers.Add(positionBuffer);

            if (data.HasNormals != 0)
            {
                normalBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, data.VertexCount, dataPtr);
                dataPtr = dataPtr + data.VertexCount * 12;
                buffers.Add(normalBuffer);
            }

            if (data.HasTexCoord != 0)
            {
                texCoordBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(8, data.VertexCount, dataPtr);
                dataPtr = dataPtr + data.VertexCount * 8;
                buffers.Add(texCoordBuffer);
            }

            // Tangents and binormals are stored back to back and only together, each using 12
            // bytes per vertex.
            if (data.HasTangent != 0)
            {
                tangentBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, data.VertexCount, dataPtr);
                dataPtr = dataPtr + data.VertexCount * 12;
                binormBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, data.VertexCount, dataPtr);
                dataPtr = dataPtr + data.VertexCount * 12;

                buffers.Add(tangentBuffer);
                buffers.Add(binormBuffer);
            }





            // The temporary decompression block is released once every buffer has been created
            // from it.
            if (uncompressedHeap != null)
                uncompressedHeap.Dispose();



            // Releases every buffer created above; an optional buffer is still null when its flag
            // was zero, hence the null-conditional calls.
            dispose = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                indexBuffer.Dispose();
                normalBuffer?.Dispose();
                texCoordBuffer?.Dispose();
                tangentBuffer?.Dispose();
                binormBuffer?.Dispose();
            });


            // Each attribute gets its own input slot (bufferIndex), which matches the separate
            // per-attribute buffers.
            var inputElements = new List<InputElement>();
            int bufferIndex = 0;
            inputElements.Add(new InputElement("POSITION", 0, Format.R32G32B32_Float, InputElement.AppendAligned, bufferIndex++));
            if (data.HasNormals != 0)
                inputElements.Add(new InputElement("NORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, bufferIndex++));
            if (data.HasTexCoord != 0)
                inputElements.Add(new InputElement("TEXCOORD", 0, Format.R32G32_Float, InputElement.AppendAligned, bufferIndex++));
            if (data.HasTangent != 0)
            {
                inputElements.Add(new InputElement("TANGENT", 0, Format.R32G32B32_Float, InputElement.AppendAligned, bufferIndex++));
                inputElements.Add(new InputElement("BINORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, bufferIndex++));
            }

            GeometryLayout layout = GeometryLayout.AsCustom(inputElements.ToArray());

            // Three combinations replace the custom layout with an Array-packed preset: normals
            // with texture coordinates and tangents, normals with texture coordinates, and normals
            // alone. Other combinations, such as positions only or positions with texture
            // coordinates, keep the custom layout.
            if (data.HasNormals != 0 && data.HasTexCoord != 0 && data.HasTangent != 0)
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array);
            else if (data.HasNormals != 0 && data.HasTexCoord != 0)
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array);
            else if (data.HasNormals != 0 && data.HasTexCoord == 0 && data.HasTangent == 0)
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);

            // The binding id depends on the final layout, so the lookup must come after the preset
            // selection.
            var layoutId = graphicsDevice.GeometryBindingCache.GetBindingId(layout);

            return new Geometry(
                PrimitiveTopology.TriangleList,
                layout,
                layoutId,
                (IndexBufferReadView)indexBuffer,
                data.BoundingBox,
               buffers.ToArray()
                );

        }
    }
}
