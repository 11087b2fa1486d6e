/*
 * Builds geometry records of the kind NvFlexSetShapes reads through its geometry pointer.
 * CollisionGeometry overlays six geometry structs at offset zero, so it holds one of them at a
 * time and its size is that of the largest. Each static factory fills one member.
 * CollisionShapeType names which member is meaningful, and ICollisionShape pairs that tag with the
 * geometry because the union itself records no type.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Explicit)]
    public struct CollisionGeometry
    {
        /// <summary>
        /// Writing any member overwrites the bytes of every other, so reading a member other than
        /// the one that was set yields reinterpreted data.
        /// </summary>
        [FieldOffset(0)]
        public SphereGeometry sphere;
        [FieldOffset(0)]
        public CapsuleGeometry capsule;
        [FieldOffset(0)]
        public BoxGeometry box;
        [FieldOffset(0)]
        public ConvexMeshGeometry convexMesh;
        [FieldOffset(0)]
        public TriangleMeshGeometry triMesh;
        [FieldOffset(0)]
        public SdfGeometry sdf;

        /// <summary>
        /// Bytes beyond the sphere data stay zero because a new CollisionGeometry starts zeroed.
        /// </summary>
        public static CollisionGeometry Sphere(float radius)
        {
            return new CollisionGeometry { sphere = new SphereGeometry { radius = radius } };
        }
        public static CollisionGeometry Capsule(float radius, float halfHeight)
        {
            return new CollisionGeometry { capsule = new CapsuleGeometry { radius = radius, halfHeight = halfHeight } };
        }
        /// <summary>
        /// size is stored unchanged as halfExtents, so a box 2 units wide on each axis needs (1, 1,
        /// 1).
        /// </summary>
        public static CollisionGeometry Box(Vector3 size)
        {
            return new CollisionGeometry { box = new BoxGeometry { halfExtents = size } };
        }
        public static CollisionGeometry ConvexMesh(ConvexMeshId id, Vector3 scale)
        {
            return new CollisionGeometry { convexMesh = new ConvexMeshGeometry { id = id, scale = scale } };
        }
        public static CollisionGeometry TriMesh(TriangleMeshId id, Vector3 scale)
        {
            return new CollisionGeometry { triMesh = new TriangleMeshGeometry { id = id, scale = scale } };
        }
        public static CollisionGeometry DistanceField(DistanceFieldId id, Vector3 scale)
        {
            return new CollisionGeometry { sdf = new SdfGeometry { id = id, scale = scale } };
        }
    }

    /// <summary>
    /// Specifies one of the collision shape geometry types supported by NvFlex.
    /// </summary>
    /// <remarks>
    /// Note: In the FLeX API, the shapes start at one, but I'm starting at zero to accomodate C# enumeration.
    /// </remarks>
    public enum CollisionShapeType
    {
        Sphere,

        Capsule,

        Box,

        ConvexMesh,

        TriangleMesh,

        DistanceField
    }
}

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    using SeldaVik.Graphics.Direct3D11.Flex.Interop;

    public interface ICollisionShape
    {
        CollisionShapeType ShapeType { get; }

        CollisionGeometry Geometry { get; }
    }
}
