/*
 * Builds Flex collision objects from basic shapes. Each node wraps a sphere, box or capsule shape,
 * together with a position and an orientation, in a CollisionObject. The sphere node also returns
 * a matrix for drawing the sphere where the collider sits.
 */
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex.Colliders {
    [FunctionLibrary("Flex Colliders")]
    public static class SimpleColliderNodes
    {
        [Metadata("flt.library.graphics.direct3d11.particles.flex.spherecollider", "SphereCollider", "Flex", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static CollisionObject SphereCollider(Vector3 position, float radius, out Matrix transform)
        {
            // SharpDX multiplies row vectors, so the scaling happens before the translation. For
            // radius 2 at (1,0,0), a point one unit from the origin ends up two units from
            // (1,0,0).
            transform = Matrix.Scaling(radius) * Matrix.Translation(position);
            // A sphere looks the same under any rotation, so the identity quaternion is enough.
            return new CollisionObject(new SphereShape(radius), position, Quaternion.Identity);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.boxcollider", "BoxCollider", "Flex", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static CollisionObject BoxCollider(Vector3 position, Vector3 size, Quaternion orientation)
        {
            return new CollisionObject(new BoxShape(size), position, orientation);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.capsulecollider", "CapsuleCollider", "Flex", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public static CollisionObject CapsuleCollider(float radius, float halfHeight, Vector3 position, Vector3 size, Quaternion orientation)
        {
            return new CollisionObject(new CapsuleShape(radius, halfHeight), position, orientation);
        }
    }

}
