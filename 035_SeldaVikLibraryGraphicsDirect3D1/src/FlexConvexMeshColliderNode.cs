/*
 * Builds a convex collision shape from a list of planes and exposes it as a CollisionObject. The
 * mesh, its shape and the collision object are created together on the first call that gets a
 * non-null library, and the same objects are then reused and returned on every later call. Each
 * call may rebuild the hull from the planes, and then applies the current size and pose.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Mathematics;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FlexConvexMeshColliderNode
    {
        /// <summary>
        /// Kept from construction; ObjExporter does not read it.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Null until the first call with a library; triMeshShape and co are created in the same
        /// step.
        /// </summary>
        private ConvexMesh triMesh;

        private ConvexMeshShape triMeshShape;

        private CollisionObject co;

        public FlexConvexMeshColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.flex.convexmesh", "ConvexCollider", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help="")]
        [Operator(false)]
        public CollisionObject ObjExporter(FlexLibrary flexLibrary, [DataCollector] IReadOnlyList<Plane> collisionPlanes, Vector3 position, Vector3 size, Quaternion orientation, bool update = true)
        {
            if (flexLibrary == null)
            {
                return null;
            }

            if (triMesh == null)
            {
                triMesh = new ConvexMesh(flexLibrary);
                triMeshShape = new ConvexMeshShape(triMesh, size);

                co = new CollisionObject(triMeshShape, position, orientation);
            }

            // With no planes the rebuild is skipped and the hull from an earlier call stays in
            // place. The hull is built with a fixed box running from -10 to 10 on each axis.
            if (update && collisionPlanes.Count > 0)
            {
                triMesh.Update(collisionPlanes.ToArray(), new Vector3(-10), new Vector3(10));

                var bounds = triMesh.Bounds;
            }

            // Applied on every call so that changes to size and pose take effect without
            // rebuilding the hull.
            triMeshShape.Size = size;
            co.UpdatePose(position, orientation);

            return co;
        }
    }
}
