namespace SeldaVik.Core.DX11.Geometry
{
    /// <summary>
    /// Provides access to a vertex table represented in as a plain flat table.
    /// </summary>
    public class FlatVertexTableReader : IVertexTableReader
    {
        private readonly int maxVertexConnections;
        private readonly int[] vertexConnectionCount;

        /// <summary>
        /// The table reserves maxVertexConnections slots per vertex, so vertex N's entries start at
        /// N * maxVertexConnections.
        /// </summary>
        public FlatVertexTableReader(int maxVertexConnections,int[] vertexConnectionCount)
        {
            this.vertexConnectionCount = vertexConnectionCount;
            this.maxVertexConnections = maxVertexConnections;
        }

        public OffsetCountPair Read(int vertexID)
        {
            // The multiplication is checked, so an offset past int range throws OverflowException
            // instead of wrapping. Example: vertex 5 with 8 slots per vertex starts at offset 40.
            return new OffsetCountPair(checked(vertexID*maxVertexConnections), vertexConnectionCount[vertexID]);
        }
    }
}
