/*
 * Converts between a Segment3 and its two end points, and derives a matrix from a segment.
 * AxisAngle builds the transform that carries the unit segment from the origin to (0, 1, 0) onto
 * the given segment.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.CompilerServices;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Segment3")]
    public static class Segments3d
    {
        [Metadata("flt.library.maths.segment3d.join", "Segment3d", "Join", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Segment3 Join(
           [Default(new float[] { -1, -1, -1 })]
            Vector3 from,
           [Default(new float[] { 1, 1, 1 })]
            Vector3 to
           )
        {
            return new Segment3(from, to);
        }

        [Metadata("flt.library.maths.segment3d.split", "Segment3d", "Split", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static void Split(
           Segment3 input,
           out Vector3 from,
           out Vector3 to
           )
        {
            from = input.From;
            to = input.To;
        }

        [Metadata("flt.library.maths.segment3d.direction", "Direction", "Segment", SubCategory = "3d", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Vector3 Direction(
           Segment3 input
           )
        {
            return input.Direction;
        }

        [Metadata("flt.library.maths.segment3d.axisangle", "AxisAngle", "Segment", SubCategory = "3d", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix AxisAngle(
            [Name("Input")]
            Segment3 line)
        {
            var transform = Matrix.Translation(line.From);

            Vector3 a = line.To - line.From;
            float l = a.Length();
            a.Normalize();

            // The rotation axis is perpendicular to both +Y and the segment direction. Alpha, the
            // angle between them, comes straight from their dot product because both vectors are
            // unit length.
            Vector3 v = Vector3.Cross(Vector3.UnitY, a);
            v.Normalize();

            float alpha = (float)Math.Acos(Vector3.Dot(a, Vector3.UnitY));

            transform = Matrix.RotationAxis(v, alpha) * transform;

            // SharpDX applies row-vector products left to right, so the order is: scale Y by l,
            // rotate +Y onto the direction, then translate to From. Example: From (1, 0, 0) and To
            // (1, 0, 2) give l = 2, axis (1, 0, 0) and alpha = π/2, so (0, 1, 0) becomes (0, 2,
            // 0), then (0, 0, 2), then (1, 0, 2), which is To.
            return Matrix.Scaling(1, l, 1) * transform;
        }
    }
}
