/*
 * Holds the offset, count and triangle arrays built by VertexConnectionFactory, answering Read
 * from the first two and handing out the third through ConnectionTable.
 */
using SharpDX;

namespace SeldaVik.Core.DX11.Geometry
{
    public class VertexConnectionOffsetTables : IVertexTableDataReader,IVertexTableReader
    {
        private readonly int[] vertexStartOffset;
        private readonly int[] vertexConnectionCount;
        private readonly Int3[] vertexConnectionTable;

        public VertexConnectionOffsetTables(int[] vertexStartOffset, int[] vertexConnectionCount, Int3[] vertexConnectionTable)
        {
            this.vertexConnectionCount = vertexConnectionCount;
            this.vertexConnectionTable = vertexConnectionTable;
            this.vertexStartOffset = vertexStartOffset;
        }


        public OffsetCountPair Read(int vertexID)
        {
            return new OffsetCountPair(vertexStartOffset[vertexID], vertexConnectionCount[vertexID]);
        }

        public Int3[] ConnectionTable
        {
            // Returns the stored array itself, not a copy, so writes through it change this
            // table's data.
            get { return vertexConnectionTable; }
        }
    }
}
