/*
 * Typed uint handles returned by NvFlexCreateConvexMesh and NvFlexCreateDistanceField.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public struct ConvexMeshId
    {
        public uint Id;
    }

    public struct DistanceFieldId
    {
        public uint Id;
    }
}
