/*
 * Holds unmanaged buffers for a static indexed mesh: one block of 32-bit indices and one block per
 * requested vertex attribute, each sized for VertexCount vertices. The copy methods fill the
 * blocks, or callers write through the returned pointers, which stay usable only until Dispose.
 */
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Core.Graphics.Geometry;

public class GeometryData : IDisposable
{
    public readonly int VertexCount;
    public readonly int IndicesCount;
    VertexAttributeData[] vertexBuffers;
    HeapMemory indexBuffer;

    public GeometryData(int vertexCount, int indicesCount, params VertexAttributeKind[] attributes)
    {
        this.VertexCount = vertexCount;
        this.IndicesCount = indicesCount;
        indexBuffer = new HeapMemory(indicesCount * sizeof(int));
        vertexBuffers = attributes.Select(a => VertexAttributeData.FromAttribute(a, vertexCount)).ToArray();
    }

    public bool HasAttribute(VertexAttributeKind attribute)
    {
        for (int i = 0; i < vertexBuffers.Length; i++)
        {
            if (vertexBuffers[i].Attribute == attribute)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Scans for the first entry of the kind and returns IntPtr.Zero when it was not requested.
    /// </summary>
    public IntPtr GetBufferData(VertexAttributeKind attribute)
    {
        for (int i = 0; i < vertexBuffers.Length; i++)
        {
            if (vertexBuffers[i].Attribute == attribute)
                return vertexBuffers[i].Data.DataPointer;
        }

        return IntPtr.Zero;
    }

    public IntPtr GetIndexData()
    {
        return indexBuffer.DataPointer;
    }

    /// <summary>
    /// Copies the attribute's vertex size times VertexCount bytes, so srcData must hold that many,
    /// and the attribute must be one passed to the constructor because the destination comes from
    /// GetBufferData.
    /// </summary>
    public void CopyBufferData(VertexAttributeKind attribute, IntPtr srcData)
    {
        SharpDX.Utilities.CopyMemory(GetBufferData(attribute), srcData, attribute.GetVertexSize() * VertexCount);
    }

    public void CopyIndexData(IntPtr srcData)
    {
        // Copies IndicesCount times 4 bytes; for example, 36 indices take 144 bytes from srcData.
        SharpDX.Utilities.CopyMemory(indexBuffer.DataPointer, srcData, IndicesCount * sizeof(int));
    }

    public void Dispose()
    {
        Utilities.SafeDisposeAll(vertexBuffers);
        Utilities.SafeDispose(ref indexBuffer);
    }

    struct VertexAttributeData : IDisposable
    {
        public VertexAttributeKind Attribute;
        public HeapMemory Data;

        public static VertexAttributeData FromAttribute(VertexAttributeKind attribute, int vertexCount)
        {
            var heap = new HeapMemory(attribute.GetVertexSize() * vertexCount);
            return new VertexAttributeData() { Attribute = attribute, Data = heap };
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref Data);
        }
    }
}
