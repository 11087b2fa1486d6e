/*
 * Builds per-vertex adjacency from a triangle index list in two passes, which must use the same
 * indices and triangle count. ComputeConnectionCount adds one to a vertex's counter for every
 * triangle corner it occupies, in a buffer sized to the vertex count. BuildConnectionTable turns
 * those counts into start offsets. It then writes, for each corner, the other two corners of its
 * triangle into that vertex's slice of one flat array. The table keeps the passed counts array
 * alongside the offsets and the flat list.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class VertexConnections
{
    public static unsafe void ComputeConnectionCount(Int3[] indices, int trianglesCount, int[] connectionCountBuffer)
    {
        // Pins the first element to get a pointer, so indices needs at least one element.
        fixed (Int3* pIndices = &indices[0])
        {
            ComputeConnectionCount((Int3*)pIndices, trianglesCount, connectionCountBuffer);
        }
    }

    /// <summary>
    /// Only increments, so counts from earlier calls accumulate unless the buffer starts zeroed.
    /// </summary>
    public static unsafe void ComputeConnectionCount(Int3* indices, int trianglesCount, int[] connectionCountBuffer)
    {        
        for (int i = 0; i < trianglesCount; i++)
        {
            var tri = indices[i];
            connectionCountBuffer[tri.X]++;
            connectionCountBuffer[tri.Y]++;
            connectionCountBuffer[tri.Z]++;
        }
    }

    public static unsafe VertexConnectionsTable BuildConnectionTable(Int3[] indices, int triangleCount, int[] connectionCountBuffer)
    {
        fixed (Int3* pIndices = &indices[0])
        {
            return BuildConnectionTable((Int3*)pIndices, triangleCount, connectionCountBuffer);
        }
    }

    public static unsafe VertexConnectionsTable BuildConnectionTable(Int3* indices, int triangleCount, int[] connectionCountBuffer)
    {        
        int connectionSum = 0;
        int[] offsetBuffer = new int[connectionCountBuffer.Length];
        for (int i = 0; i < connectionCountBuffer.Length; i++)
        {
            offsetBuffer[i] = connectionSum;
            // Each corner adds two neighbor entries, so counts [2,1,2,1] give offsets [0,4,6,10]
            // and 12 entries in total.
            connectionSum += connectionCountBuffer[i] * 2; // Representation of vertex connections
        }

        int[] tempOffsetBuffer = new int[connectionCountBuffer.Length];
        int[] detailedConnections = new int[connectionSum];
        // The copy serves as write cursors that advance as entries land, while offsetBuffer must
        // keep the slice starts for the table.
        Array.Copy(offsetBuffer, tempOffsetBuffer, offsetBuffer.Length);

        for (int i = 0; i < triangleCount; i++)
        {
            var tri = indices[i];

            // Neighbors are written in the triangle's cyclic order after the vertex. For triangles
            // (0,1,2) and (0,2,3), vertex 0 gets [1,2,2,3] and vertex 2 gets [0,1,3,0], so shared
            // neighbors repeat.
            int group0 = tempOffsetBuffer[tri.X];
            detailedConnections[group0++] = tri.Y;
            detailedConnections[group0++] = tri.Z;
            tempOffsetBuffer[tri.X] = group0;

            int group1 = tempOffsetBuffer[tri.Y];
            detailedConnections[group1++] = tri.Z;
            detailedConnections[group1++] = tri.X;
            tempOffsetBuffer[tri.Y] = group1;

            int group2 = tempOffsetBuffer[tri.Z];
            detailedConnections[group2++] = tri.X;
            detailedConnections[group2++] = tri.Y;
            tempOffsetBuffer[tri.Z] = group2;
        }

        return new VertexConnectionsTable(offsetBuffer, connectionCountBuffer, detailedConnections);
    }
}

public class VertexConnectionsTable
{
    /// <summary>
    /// Vertex v has twice vertexConnectionCount[v] entries in vertexConnectionTable, starting at
    /// vertexStartOffset[v].
    /// </summary>
    public readonly int[] vertexStartOffset;
    public readonly int[] vertexConnectionCount;
    public readonly int[] vertexConnectionTable;

    public VertexConnectionsTable(int[] vertexStartOffset, int[] vertexConnectionCount, int[] vertexConnectionTable)
    {
        this.vertexConnectionCount = vertexConnectionCount;
        this.vertexConnectionTable = vertexConnectionTable;
        this.vertexStartOffset = vertexStartOffset;
    }
}
