using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public struct BoundingCone
    {
        /// <summary>
        /// Base of the cone
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Direction the cone is facing from its base position towards its tip
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// Length of the cone
        /// </summary>
        public float Length;

        /// <summary>
        /// Radius at the tip / length along the face where it is facing down, this ties us with a point in space that is possible to make a cone with
        /// If this was at origin, it'd be 0, which is a singularity.
        /// </summary>
        public float RadiusAtLength;

        /// <summary>
        /// Maps a unit cone along +Y: X and Z scale by RadiusAtLength, Y by Length, then it is
        /// rotated to Direction and moved to Position.
        /// </summary>
        public Matrix AsMatrix()
        {
            LineSegment3 lineSegment = new LineSegment3(Vector3.Zero, Direction);
            Matrix mat = lineSegment.AxisAngleMatrix();
            Matrix translate = Matrix.Translation(Position);
            return Matrix.Scaling(RadiusAtLength, Length, RadiusAtLength) * mat * translate;
        }

    }
}
