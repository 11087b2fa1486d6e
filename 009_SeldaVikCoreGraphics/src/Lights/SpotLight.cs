namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    /// <summary>
    /// A spot light as shaders read it: a point light's rows followed by the cone's direction,
    /// its opening angle and the falloff towards the cone's edge.
    /// </summary>
    public struct SpotLight
    {
        public Vector3 Position;
        public float AttenuationStart;
        public Vector3 Color;
        public float AttenuationEnd;
        public Vector3 Direction;
        public float Fov;
        public float FovDecay;

        /// <summary>
        /// The left-handed view from the light's position along its direction.
        /// </summary>
        public Matrix ViewLH
        {
            get
            {
                var up = System.Math.Abs(Vector3.Normalize(this.Direction).Y) > 0.99f ? Vector3.UnitZ : Vector3.UnitY;
                return Matrix.LookAtLH(this.Position, this.Position + this.Direction, up);
            }
        }

        /// <summary>
        /// The square left-handed projection of the cone (Fov in radians).
        /// </summary>
        public Matrix ProjectionLH(float nearPlane, float farPlane)
        {
            return Matrix.PerspectiveFovLH(this.Fov, 1f, nearPlane, farPlane);
        }

        /// <summary>
        /// Moves the position and direction into the space of the given matrix (e.g. a camera view).
        /// </summary>
        public void Transform(ref Matrix matrix)
        {
            this.Position = Vector3.TransformCoordinate(this.Position, matrix);
            this.Direction = Vector3.Normalize(Vector3.TransformNormal(this.Direction, matrix));
        }
    }
}
