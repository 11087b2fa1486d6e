/*
 * Defines six collision shapes: sphere, capsule, box, convex mesh, triangle mesh and distance
 * field. Each reports a fixed shape type and builds its CollisionGeometry from its current fields
 * on every read. The container reads both when it fills the solver buffers, so changing a public
 * field takes effect at the next buffer update. The mesh and field shapes also hold the native
 * object and read its Id each time, so the object must not be disposed while the shape is in use.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class SphereShape : ICollisionShape
    {
        public float Radius;

        /// <summary>
        /// Leaves Radius at 0 until it is set.
        /// </summary>
        public SphereShape()
        {
        }
        
        public SphereShape(float radius)
        {
            Radius = radius;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Sphere; }
        }

        public CollisionGeometry Geometry
        {
            // Built fresh on each read from the current Radius.
            get { return CollisionGeometry.Sphere(this.Radius); }
        }
    }

    public class CapsuleShape : ICollisionShape
    {
        public float Radius;
        public float HalfHeight;

        public CapsuleShape(float Radius, float HalfHeight)
        {
            this.Radius = Radius;
            this.HalfHeight = HalfHeight;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Capsule; }
        }

        public CollisionGeometry Geometry
        {
            // Built from the current Radius and HalfHeight on each read.
            get { return CollisionGeometry.Capsule(Radius, HalfHeight); }
        }
    }

    public class BoxShape : ICollisionShape
    {
        public Vector3 Size;

        public BoxShape(Vector3 size)
        {
            this.Size = size;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Box; }
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.Box(Size); }
        }
    }

    public class ConvexMeshShape : ICollisionShape
    {
        /// <summary>
        /// Held by reference and never disposed here; the mesh's owner decides when to dispose it.
        /// </summary>
        readonly ConvexMesh mesh;
        public Vector3 Size;

        public CollisionShapeType ShapeType { get { return CollisionShapeType.ConvexMesh; } }

        public ConvexMeshShape(ConvexMesh mesh, Vector3 size)
        {
            if (mesh == null)
                throw new ArgumentNullException("mesh");

            this.mesh = mesh;
            this.Size = size;
        }

        public CollisionGeometry Geometry
        {
            // Reads mesh.Id at call time, so it picks up the current handle, or zero after the
            // mesh is disposed.
            get { return CollisionGeometry.ConvexMesh(this.mesh.Id, this.Size); }
        }
    }

    public class TriangleMeshShape : ICollisionShape
    {
        readonly TriangleMesh mesh;
        public Vector3 Size;

        public CollisionShapeType ShapeType { get { return CollisionShapeType.TriangleMesh; } }

        public TriangleMeshShape(TriangleMesh mesh, Vector3 size)
        {
            if (mesh == null)
                throw new ArgumentNullException("mesh");

            this.mesh = mesh;
            this.Size = size;
        }

        public CollisionGeometry Geometry
        {
            // Uses the mesh's current Id and Size on each read.
            get { return CollisionGeometry.TriMesh(this.mesh.Id, Size); }
        }
    }

    public class DistanceFieldShape : ICollisionShape
    {
        readonly DistanceField field;
        public Vector3 Size;

        public CollisionShapeType ShapeType { get { return CollisionShapeType.DistanceField; } }

        public DistanceFieldShape(DistanceField field, Vector3 size)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            this.field = field;
            this.Size = size;
        }

        public CollisionGeometry Geometry
        {
            // Passes the field's current Id, so the field must still be live when the container
            // updates its buffers.
            get { return CollisionGeometry.DistanceField(this.field.Id, this.Size); }
        }
    }
}
