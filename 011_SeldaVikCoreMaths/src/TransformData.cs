/*
 * Gathers SharpDX transform helpers: Pose builds one matrix from scale, rotation and translation,
 * and Rotation turns three angles of a chosen unit into a quaternion. StaticColorTransformations
 * offers fixed colour matrices, and TransformationUtils builds a view and an off-centre
 * perspective that frame a unit rectangle placed by an object transform.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Position, Scale and Rotation (in degrees) into Matrix transformation calculation
    /// </summary>
    public struct Pose
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Vector3 Rotation;

        /// <summary>
        /// Gives the identity pose; a default-constructed Pose has zero scale instead, which
        /// collapses everything.
        /// </summary>
        public static Pose Default
        {
            get
            {
                return new Pose()
                {
                    Position = Vector3.Zero,
                    Scale = Vector3.One,
                    Rotation = Vector3.Zero
                };
            }
        }

        public Matrix ToMatrix()
        {
            GetMatrix(out var result);
            return result;
        }

        public void GetMatrix(out Matrix result)
        {
            // In SharpDX's row-vector order, vertices are scaled, then rotated, then translated;
            // Rotation.Y goes in as yaw, X as pitch and Z as roll, each multiplied by the same
            // factor.
            result = Matrix.Scaling(this.Scale) *
                     Matrix.RotationYawPitchRoll(
                         Rotation.Y * 0.0174533f,
                         Rotation.X * 0.0174533f,
                         Rotation.Z * 0.0174533f
                        )
                     * Matrix.Translation(this.Position);
        }
    }

    public struct Rotation
    {
        public float Pitch;
        public float Yaw;
        public float Roll;
        public AngleType AngleType;

        [Core.Attributes.Ignore]
        public Quaternion Quaternion
        {
            get
            {
                AngleSingle angle1 = new AngleSingle(this.Pitch, AngleType);
                AngleSingle angle2 = new AngleSingle(this.Yaw, AngleType);
                AngleSingle angle3 = new AngleSingle(this.Roll, AngleType);
                // AngleSingle reads each stored value in the unit set by AngleType, and the
                // arguments go in yaw, pitch, roll order.
                return Quaternion.RotationYawPitchRoll(angle2.Radians, angle1.Radians, angle3.Radians);
            }
        }
    }

    public static class StaticColorTransformations
    {
        public static Matrix GreyScale => new Matrix(
            0.33f, 0.33f, 0.33f, 0.0f,
            0.59f, 0.59f, 0.59f, 0.0f,
            0.11f, 0.11f, 0.11f, 0.0f,
            0.00f, 0.00f, 0.00f, 1.0f);

        /// <summary>
        /// Each channel becomes 1 - c, so 0.2 turns into 0.8.
        /// </summary>
        public static Matrix Invert => new Matrix(
            -1.0f, 0.00f, 0.00f, 0.00f,
            0.00f, -1.0f, 0.00f, 0.00f,
            0.00f, 0.00f, -1.0f, 0.00f,
            1.00f, 1.00f, 1.00f, 1.00f);

        public static Matrix Sepia => new Matrix(
            0.393f, 0.349f, 0.272f, 0.0f,
            0.769f, 0.686f, 0.534f, 0.0f,
            0.189f, 0.168f, 0.131f, 0.0f,
            0.000f, 0.000f, 0.000f, 1.0f);

        /// <summary>
        /// Each channel becomes 1.5*(R+G+B) - 1, so mid grey 0.5 gives 1.25 and dark 0.2 gives
        /// -0.1, with no clamping here.
        /// </summary>
        public static Matrix BlackAndWhite => new Matrix(
            1.5f, 1.5f, 1.5f, 0.0f,
            1.5f, 1.5f, 1.5f, 0.0f,
            1.5f, 1.5f, 1.5f, 0.0f,
           -1.0f, -1.0f, -1.0f, 1.0f);

        public static Matrix Polaroid => new Matrix(
            1.438f,     -0.062f,   -0.062f,   0.0f,   
            -0.122f,    1.378f,    -0.122f,   0.0f,   
            0.016f,     -0.016f,   1.483f,    0.0f,   
            -0.03f,     0.05f,     -0.02f,    1.0f);
    }

    public static class TransformationUtils
    {
        public static void PerspectiveLookAtRectangle(Vector3 cameraPosition,
                                                      float near, float far,
                                                      Matrix objectTransform,
                                                      bool scale,
                                                      out Matrix view, out Matrix projection)
        {
            Matrix invertObjectTransform = Matrix.Invert(objectTransform);
            // The view copies the object's rotation and scale but is placed at the camera, so
            // after inversion its axes follow the rectangle's local axes.
            view = objectTransform; view.TranslationVector = cameraPosition;
            view.Invert();
            // This is the camera in the rectangle's local space; the frustum bounds shift the unit
            // square [-0.5, 0.5] by its X and Y so the window stays over the rectangle.
            Vector3 targetObjectSpace = Vector3.TransformCoordinate(cameraPosition, invertObjectTransform);

            // Near distance is near plus the camera's depth before the plane: a camera at local Z
            // -2 with near 0.1 gives 2.1, while trueDistance is 2.
            float distance = near - targetObjectSpace.Z;
            projection = Matrix.PerspectiveOffCenterLH(-0.5f - targetObjectSpace.X, 0.5f - targetObjectSpace.X, -0.5f - targetObjectSpace.Y, 0.5f - targetObjectSpace.Y, distance, far - targetObjectSpace.Z);

            var trueDistance = -targetObjectSpace.Z;
            if (scale)
            {
                // Multiplying the X and Y scale by the plane distance over the near distance moves
                // the unit window from the near plane to the rectangle's plane.
                projection.M11 *= trueDistance / distance;
                projection.M22 *= trueDistance / distance;
            }
        }
    }
}
