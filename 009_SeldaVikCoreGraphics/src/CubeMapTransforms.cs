/*
 * Builds left-handed view and projection matrices for rendering the six faces of a cube map from
 * one position. The two parallel tables are indexed by face from 0 to 5, in the order +X, -X, +Y,
 * -Y, +Z, -Z. LookatLH pairs one entry from each table, and ProjectionLH gives the square frustum
 * that every face shares.
 */
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public class CubeMapTransforms
    {
        public static readonly IReadOnlyList<Vector3> LookAtVectors =
            new Vector3[] 
            {
                Vector3.UnitX, 
                -Vector3.UnitX, 
                Vector3.UnitY, 
                -Vector3.UnitY, 
                Vector3.UnitZ, 
                -Vector3.UnitZ,
            };

        /// <summary>
        /// The +Y and -Y faces take a Z-axis up vector because UnitY would be parallel to their
        /// view direction.
        /// </summary>
        public static readonly IReadOnlyList<Vector3> UpVectors = 
            new Vector3[] 
            { 
                Vector3.UnitY, 
                Vector3.UnitY, 
                -Vector3.UnitZ, 
                Vector3.UnitZ, 
                Vector3.UnitY, 
                Vector3.UnitY
            };

        /// <summary>
        /// viewIndex must be 0 to 5, or the list indexer throws.
        /// </summary>
        public static Matrix LookatLH(Vector3 position, int viewIndex)
        {
            var target = position + LookAtVectors[viewIndex];
            return Matrix.LookAtLH(position, target, UpVectors[viewIndex]);
        }

        /// <summary>
        /// A 90 degree field of view with aspect 1 makes each face cover exactly one side of the
        /// cube.
        /// </summary>
        public static Matrix ProjectionLH(float nearPlane, float farPlane)
        {
            return Matrix.PerspectiveFovLH(MathUtil.PiOverTwo, 1.0f, nearPlane, farPlane);
        }
    }
}
