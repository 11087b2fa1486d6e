/*
 * Maps a vertex ID to an offset and count in a shared connection table; PrefixSumVertexTableReader
 * answers from two caller-supplied arrays indexed by vertex ID.
 */
namespace SeldaVik.Core.DX11.Geometry
{
    public struct OffsetCountPair
    {
        public readonly int offset;
        public readonly int count;

        public OffsetCountPair(int offset,int count)
        {
            this.offset = offset;
            this.count = count;
        }
    }

    public class PrefixSumVertexTableReader : IVertexTableReader
    {
        private readonly int[] vertexStartOffset;
        private readonly int[] vertexConnectionCount;

        public PrefixSumVertexTableReader(int[] vertexStartOffset, int[] vertexConnectionCount)
        {
            this.vertexConnectionCount = vertexConnectionCount;
            this.vertexStartOffset = vertexStartOffset;
        }

        public OffsetCountPair Read(int vertexID)
        {
            // With offsets {0,2,5} and counts {2,3,1}, Read(1) gives offset 2, count 3; an ID
            // beyond either array throws IndexOutOfRangeException.
            return new OffsetCountPair(vertexStartOffset[vertexID],vertexConnectionCount[vertexID]);
        }
    }
    /// <summary>
    /// Provides access to a vertex table.
    /// </summary>
    public interface IVertexTableReader
    {
        OffsetCountPair Read(int vertexID);
    }
}
