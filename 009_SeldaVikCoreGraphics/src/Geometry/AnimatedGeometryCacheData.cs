/*
 * Holds unmanaged buffers for an indexed mesh that spans several frames: one block of 32-bit
 * indices and one block per requested vertex attribute. An attribute flagged as animated gets room
 * for every frame; an unflagged one holds a single set of values shared by all frames. Queries
 * scan the attribute list in order and use the first entry of a matching kind. Pointers they
 * return stay usable only until Dispose frees the blocks.
 */
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Core.Graphics.Geometry;

public class AnimatedGeometryCacheData : IDisposable
{
    public readonly int VertexCount;
    public readonly int IndicesCount;
    public readonly int FrameCount;
    VertexAttributeData[] vertexBuffers;
    HeapMemory indexBuffer;

    public AnimatedGeometryCacheData(int vertexCount, int indicesCount, int frameCount, params Tuple<VertexAttributeKind, bool>[] attributes)
    {
        this.VertexCount = vertexCount;
        this.IndicesCount = indicesCount;
        this.FrameCount = frameCount;
        indexBuffer = new HeapMemory(indicesCount * sizeof(int));
        // Each tuple pairs an attribute kind (Item1) with its animated flag (Item2); a repeated
        // kind still allocates a block, but lookups only ever reach the first one.
        vertexBuffers = attributes.Select(a => VertexAttributeData.FromAttribute(a.Item1, vertexCount, frameCount, a.Item2)).ToArray();
    }

    /// <summary>
    /// Returns false both for a static attribute and for one that was never requested; use
    /// HasAttribute to tell the two apart.
    /// </summary>
    public bool IsAnimated(VertexAttributeKind attribute)
    {
        for (int i = 0; i < vertexBuffers.Length; i++)
        {
            if (vertexBuffers[i].Attribute == attribute)
                return vertexBuffers[i].IsAnimated;
        }

        return false;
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
    /// Returns IntPtr.Zero when the attribute was not requested, so check HasAttribute or the
    /// result before writing through it.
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

    public void Dispose()
    {
        Utilities.SafeDisposeAll(vertexBuffers);
        Utilities.SafeDispose(ref indexBuffer);
    }

    struct VertexAttributeData : IDisposable
    {
        public VertexAttributeKind Attribute;
        public HeapMemory Data;
        public bool IsAnimated;
        public int ElementCount;

        public static VertexAttributeData FromAttribute(VertexAttributeKind attribute, int vertexCount, int frameCount, bool isAnimated)
        {
            // Animated data stores every frame: 100 vertices over 30 frames give 3000 elements,
            // while a static attribute keeps 100.
            int numElements = isAnimated ? vertexCount * frameCount : vertexCount;
            var heap = new HeapMemory(attribute.GetVertexSize() * numElements);

            return new VertexAttributeData() { Attribute = attribute, Data = heap, ElementCount = numElements, IsAnimated = isAnimated };
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref Data);
        }
    }
}
