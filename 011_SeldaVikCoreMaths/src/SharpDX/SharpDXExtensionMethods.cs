/*
 * Adds size, centre and matrix helpers to SharpDX boxes, spheres and vectors. The AsMatrix methods
 * express a shape as a transform of a unit shape at the origin. ApplyTransform, TransformPose and
 * TransformPoseUv build on the box version to place a posed box in the world, or to map world
 * points back into the box's 0 to 1 volume.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SharpDX
{
    public static class SharpDXExtensionMethods
    {
        public static Vector3 Center(this BoundingBox boundingBox)
        {
            return (boundingBox.Maximum + boundingBox.Minimum) * 0.5f;
        }
        public static Vector3 Size(this BoundingBox boundingBox)
        {
            // Size keeps signs, so an inverted box gives negative components. AbsoluteSize, Width,
            // Height and Depth take absolute values.
            return boundingBox.Maximum - boundingBox.Minimum;
        }
        public static Vector3 AbsoluteSize(this BoundingBox boundingBox)
        {
            return (boundingBox.Maximum - boundingBox.Minimum).Abs();
        }
        public static float Width(this BoundingBox boundingBox)
        {
            return Math.Abs(boundingBox.Maximum.X - boundingBox.Minimum.X);
        }
        public static float Height(this BoundingBox boundingBox)
        {
            return Math.Abs(boundingBox.Maximum.Y - boundingBox.Minimum.Y);
        }
        public static float Depth(this BoundingBox boundingBox)
        {
            return Math.Abs(boundingBox.Maximum.Z - boundingBox.Minimum.Z);
        }

        public static Vector3 Abs(this Vector3 input)
        {
            return new Vector3(input.X > 0 ? input.X : -input.X, input.Y > 0 ? input.Y : -input.Y, input.Z > 0 ? input.Z : -input.Z);
        }
        public static float MinComponent(this Vector3 v)
        {
            var min = v.X < v.Y ? v.X : v.Y;
            return min < v.Z ? min : v.Z;
        }
        public static float MaxComponent(this Vector3 v)
        {
            var max = v.X > v.Y ? v.X : v.Y;
            return max > v.Z ? max : v.Z;
        }

        /// <summary>
        /// Return the matrix representation of the bounding sphere.
        /// </summary>
        public static Matrix AsMatrix(this BoundingSphere boundingSphere)
        {
            // Scales by the diameter, so the matrix maps a sphere of radius 0.5 at the origin onto
            // this sphere; radius 2 gives scale 4.
            float diameter = boundingSphere.Radius * 2;
            Matrix returnMat = Matrix.Identity;
            returnMat.M11 = diameter;
            returnMat.M22 = diameter;
            returnMat.M33 = diameter;
            returnMat.M41 = boundingSphere.Center.X;
            returnMat.M42 = boundingSphere.Center.Y;
            returnMat.M43 = boundingSphere.Center.Z;
            return returnMat;
        }

        public static Matrix AsMatrix(this BoundingBox boundingBox)
        {
            // Maps the unit cube from -0.5 to 0.5 onto the box: for a 4-wide box centred at x = 1,
            // x = 0.5 goes to 3.
            return new Matrix(boundingBox.Width(), 0, 0, 0,
                0, boundingBox.Height(), 0, 0,
                0, 0, boundingBox.Depth(), 0,
                boundingBox.Center().X, boundingBox.Center().Y, boundingBox.Center().Z, 1);
        }
        public static Matrix ApplyTransform(this BoundingBox boundingBox, ref Vector3 translate, ref Vector3 scale, ref Vector3 rotation)
        {
            Matrix centerBB = boundingBox.AsMatrix();
            // Scales and rotates about the box centre, then translates. Rotation is in degrees,
            // with Y as yaw, X as pitch and Z as roll, each converted by about pi/180.
            Matrix rt = Matrix.Transformation(boundingBox.Center(), Quaternion.Identity, scale, boundingBox.Center(), Quaternion.RotationYawPitchRoll(rotation.Y * 0.0174533f, rotation.X * 0.0174533f, rotation.Z * 0.0174533f), translate);
            // The box matrix runs first, so the product maps the unit cube straight to the
            // transformed box.
            return centerBB *  rt;
        }

        public static Matrix TransformPose(this BoundingBox boundingBox, ref Pose pose)
        {
            // Forwards the pose's Position, Scale and Rotation by reference.
            return  boundingBox.ApplyTransform(ref pose.Position, ref pose.Scale, ref pose.Rotation);
        }

        public static Matrix TransformPoseUv(this BoundingBox boundingBox, ref Pose pose)
        {
            // Inverting maps a world point into the unit cube's -0.5 to 0.5 range, and the
            // translation shifts that to 0 to 1. The posed box centre therefore maps to (0.5, 0.5,
            // 0.5).
            return Matrix.Invert(boundingBox.TransformPose(ref pose)) * Matrix.Translation(0.5f, 0.5f, 0.5f);
        }
    }
}
