namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    /// <summary>
    /// One scene light of any type. Position is used by point and spot lights, Orientation by
    /// directional and spot lights; like a camera, a light shines along its local +Z. Radius is
    /// the distance the light reaches, FieldOfView the spot cone angle in degrees.
    /// </summary>
    public class Light
    {
        public bool Enabled;

        public LightType LightType;

        public Color4 Color;

        public Vector3 Position;

        public Quaternion Orientation;

        public float Radius;

        public float AmbientOcclusionFactor;

        public bool ApplyOnTransparent;

        public bool CastShadows;

        public float FieldOfView;

        public float FieldOfViewDecay;

        public ShadowMapSettings ShadowMapSettings;

        public VolumetricSettings VolumetricSettings;

        public IntensityMapSettings IntensityMapSettings;

        /// <summary>
        /// An enabled white point light reaching one unit, with the default settings objects.
        /// </summary>
        public Light()
        {
            this.Enabled = true;
            this.LightType = LightType.Point;
            this.Color = Color4.White;
            this.Position = Vector3.Zero;
            this.Orientation = Quaternion.Identity;
            this.Radius = 1f;
            this.AmbientOcclusionFactor = 1f;
            this.FieldOfView = 45f;
            this.FieldOfViewDecay = 10f;
            this.ShadowMapSettings = new ShadowMapSettings();
            this.VolumetricSettings = new VolumetricSettings();
            this.IntensityMapSettings = new IntensityMapSettings();
        }

        /// <summary>
        /// The unit vector the light shines along, in world space.
        /// </summary>
        public Vector3 Direction => Vector3.Transform(Vector3.UnitZ, this.Orientation);

        /// <summary>
        /// The left-handed view from the light's position along its direction.
        /// </summary>
        public Matrix ViewLH => Matrix.Invert(Matrix.RotationQuaternion(this.Orientation) * Matrix.Translation(this.Position));

        /// <summary>
        /// The square left-handed projection of the spot cone.
        /// </summary>
        public Matrix ProjectionLH(float nearPlane, float farPlane)
        {
            return Matrix.PerspectiveFovLH(MathUtil.DegreesToRadians(this.FieldOfView), 1f, nearPlane, farPlane);
        }

        /// <summary>
        /// A square perspective camera at the light looking down the cone, reaching Radius.
        /// </summary>
        public Camera GetSpotLightCamera(float nearPlane)
        {
            var camera = new Camera();
            camera.Position = this.Position;
            camera.Orientation = this.Orientation;
            camera.FieldOfView = this.FieldOfView;
            camera.AspectRatio = 1f;
            camera.AutoAspectRatio = false;
            camera.NearPlane = nearPlane;
            camera.FarPlane = this.Radius;
            return camera;
        }

        /// <summary>
        /// An orthographic camera looking along the light's direction that sees the whole box,
        /// with inflate added on every side so casters just outside still reach the map.
        /// </summary>
        public Camera FitDirectionalLightCamera(BoundingBox boundingBox, float inflate)
        {
            var camera = new Camera();
            camera.Orientation = this.Orientation;
            camera.Position = Vector3.Zero;
            camera.Orthographic = true;
            camera.AutoAspectRatio = false;

            // The box corners in light space give its extent across and along the light.
            var view = camera.ViewMatrix;
            var bounds = ShadowMapUtilities.LightSpaceBounds(boundingBox.GetCorners(), view, inflate);
            var min = bounds.Minimum;
            var max = bounds.Maximum;

            // Placed at the middle of the near face, so the box lies between the planes.
            var eye = new Vector3((min.X + max.X) * 0.5f, (min.Y + max.Y) * 0.5f, min.Z);
            camera.Position = Vector3.TransformCoordinate(eye, Matrix.Invert(view));
            camera.OrthoWidth = max.X - min.X;
            camera.OrthoHeight = max.Y - min.Y;
            camera.AspectRatio = camera.OrthoWidth / camera.OrthoHeight;
            camera.NearPlane = 0f;
            camera.FarPlane = max.Z - min.Z;
            return camera;
        }
    }
}
