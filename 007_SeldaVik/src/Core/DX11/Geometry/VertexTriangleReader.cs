/*
 * Enumerates a vertex's triangles by asking an IVertexTableReader for its offset and count and
 * yielding that slice of a shared Int3 table.
 */
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Geometry
{
    public class VertexTriangleReader : IVertexTriangleReader
    {
        private readonly IVertexTableReader tableReader;
        private readonly Int3[] dataTable;

        public VertexTriangleReader(IVertexTableReader tableReader,Int3[] dataTable)
        {
            this.tableReader = tableReader;
            this.dataTable = dataTable;
        }

        public IEnumerable<Int3> GetTriangles(int vertexID)
        {
            // Runs only when enumeration starts, because this is an iterator method.
            var info = tableReader.Read(vertexID);
            for (int i=0;i<info.count;i++)
            {
                var tri = dataTable[info.offset+i];
                yield return tri;
            }
        }
    }
}
