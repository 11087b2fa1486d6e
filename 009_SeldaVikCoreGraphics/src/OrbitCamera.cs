/*
 * Camera that orbits a Target at a given Distance using yaw, pitch and roll, and builds its view
 * transform from these values on every read.
 */
namespace SeldaVik.Core.Graphics
{
    using SeldaVik.Core.Attributes;
    using SharpDX;

    public class OrbitCamera
    {
        public OrbitCamera()
        {
            this.Target = Vector3.Zero;
            // Pitch, Yaw, Roll and FieldOfView are not set here and start at zero.
            this.Distance = 15f;
        }

        public Vector3 Target { get; set; }

        public float Pitch { get; set; }

        public float Yaw { get; set; }

        public float Roll { get; set; }

        public float Distance { get; set; }

        public float FieldOfView { get; set; }

        #region Calculated Matrices

        /// <summary>
        /// Computed from the other properties on each get, and marked Ignore.
        /// </summary>
        [Ignore]
        public Matrix Transform
        {
            get
            {
                Matrix dist = Matrix.Translation(0, 0, this.Distance);
                Matrix rotation = Matrix.RotationYawPitchRoll(this.Yaw, this.Pitch, this.Roll);
                // Moves the target to the origin, applies the inverse rotation, then offsets by Distance on
                // Z; reordering the product changes the result.
                return Matrix.Translation(-this.Target) * Matrix.Invert(rotation) * dist;
            }
        }

        public void UpdateTarget(Vector3 amount)
        {
            var rotation = Matrix.RotationYawPitchRoll(this.Yaw, this.Pitch, this.Roll);
            // Scaling by Distance makes the same input pan further when the camera is farther
            // away; Distance 15 and amount (0.1, 0, 0) moves by 1.5 units before rotation.
            amount *= this.Distance;
            // The inverse rotation turns the camera-relative offset into world space before it is
            // added to Target.
            amount = Vector3.TransformCoordinate(amount, Matrix.Invert(rotation));
            this.Target += amount;
        }

        #endregion Calculated Matrices
    }
}
