/*
 * Describes a subset of geometry as a vertex range and an index range, each given by a start and a
 * count.
 */
namespace SeldaVik.Core.Graphics.Geometry
{
    public struct GeometrySubsetInformation
    {
        public int VertexCount;
        public int StartVertexLocation;
        
        public int IndexCount;
        public int StartIndexLocation;
    }
}
