/*
 * Holds three integer arrays as the caller gives them: a start offset per vertex, a connection
 * count per vertex and a flat connection table.
 */
namespace SeldaVik.Core.Graphics.Geometry.Processing
{
    public class VertexConnectionsTable
    {
        private readonly int[] vertexStartOffset;
        private readonly int[] vertexConnectionCount;
        private readonly int[] vertexConnectionTable;

        /// <summary>
        /// Keeps the array references as passed, with no null or length checks.
        /// </summary>
        public VertexConnectionsTable(int[] vertexStartOffset, int[] vertexConnectionCount, int[] vertexConnectionTable)
        {
            this.vertexConnectionCount = vertexConnectionCount;
            this.vertexConnectionTable = vertexConnectionTable;
            this.vertexStartOffset = vertexStartOffset;
        }
    }
}
