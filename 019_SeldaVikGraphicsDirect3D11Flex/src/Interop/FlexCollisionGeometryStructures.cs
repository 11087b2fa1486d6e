/*
 * Sequential layouts fix the field order of each geometry kind inside the CollisionGeometry union.
 * The mesh and distance-field variants pair a scale with a typed id, while capsule and box hold
 * only their dimensions.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region SphereGeometry
    #endregion

    #region CapsuleGeometry
    [StructLayout(LayoutKind.Sequential)]
    public struct CapsuleGeometry
    {
        public float radius;
        public float halfHeight;
    }
    #endregion

    #region BoxGeometry
    [StructLayout(LayoutKind.Sequential)]
    public struct BoxGeometry
    {
        public Vector3 halfExtents;
    }
    #endregion

    #region ConvexMeshGeometry
    [StructLayout(LayoutKind.Sequential)]
    public struct ConvexMeshGeometry
    {
        public Vector3 scale;
        public ConvexMeshId id;
    }
    #endregion

    #region TriangleMeshGeometry
    #endregion

    #region SdfGeometry
    [StructLayout(LayoutKind.Sequential)]
    public struct SdfGeometry
    {
        public Vector3 scale;
        public DistanceFieldId id;
    }
    #endregion
}
