/*
 * Pairs a 64-bit offset with a 64-bit length.
 */
namespace SeldaVik.Core.Graphics.Geometry.Meshes
{
    public struct TriangleMeshAssetLocation
    {
        public long Offset;
        public long Length;
    }
}
