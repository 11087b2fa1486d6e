namespace SeldaVik.Core.Graphics
{
    using SeldaVik.Core.Graphics.Interop;
    using SeldaVik.Core.Maths;
    using SharpDX;

    /// <summary>
    /// A view into the scene: a pose (position and orientation) with a perspective or orthographic
    /// lens. The view and projection are derived from the properties on each read, unless a custom
    /// view or projection was set. A left-handed camera looks along its local +Z, a right-handed
    /// one along -Z.
    /// </summary>
    public class Camera
    {
        CameraProperties properties;

        /// <summary>
        /// Five units back from the origin looking at it, 60 degrees wide, square, planes at 0.05
        /// and 100.
        /// </summary>
        public Camera()
        {
            properties = new CameraProperties()
            {
                position = new Vector3(0, 0, -5),
                orientation = Quaternion.Identity,
                fieldOfView = 60,
                aspectRatio = 1,
                autoAspectRatio = true,
                nearPlane = 0.05f,
                farPlane = 100,
                orthoWidth = 1,
                orthoHeight = 1,
                handedness = Handedness.Left,
                cocFactors = new Vector4(0, 5, 6, 30),
                customView = Matrix.Identity,
                customProjection = Matrix.Identity,
            };
            Name = "";
        }

        public Camera(CameraProperties properties, string name)
        {
            this.properties = properties;
            Name = name;
        }

        /// <summary>
        /// A new default camera on every read, so no caller can change another's fallback.
        /// </summary>
        public static Camera Default => new Camera();

        public string Name { get; }

        public CameraProperties Properties { get => properties; set => properties = value; }

        public Vector3 Position { get => properties.position; set => properties.position = value; }

        public Quaternion Orientation { get => properties.orientation; set => properties.orientation = value; }

        /// <summary>
        /// In degrees, across the vertical.
        /// </summary>
        public float FieldOfView { get => properties.fieldOfView; set => properties.fieldOfView = value; }

        public float AspectRatio { get => properties.aspectRatio; set => properties.aspectRatio = value; }

        public bool AutoAspectRatio { get => properties.autoAspectRatio; set => properties.autoAspectRatio = value; }

        public float NearPlane { get => properties.nearPlane; set => properties.nearPlane = value; }

        public float FarPlane { get => properties.farPlane; set => properties.farPlane = value; }

        public bool Orthographic { get => properties.orthographic; set => properties.orthographic = value; }

        public float OrthoWidth { get => properties.orthoWidth; set => properties.orthoWidth = value; }

        public float OrthoHeight { get => properties.orthoHeight; set => properties.orthoHeight = value; }

        /// <summary>
        /// An offset of the image in normalized device units, applied after projection.
        /// </summary>
        public Vector2 LensShift { get => properties.lensShift; set => properties.lensShift = value; }

        public Handedness Handedness { get => properties.handedness; set => properties.handedness = value; }

        public Vector4 CocFactors { get => properties.cocFactors; set => properties.cocFactors = value; }

        /// <summary>
        /// The unit vector the camera looks along, in world space.
        /// </summary>
        public Vector3 Direction
        {
            get
            {
                var forward = properties.handedness == Handedness.Right ? -Vector3.UnitZ : Vector3.UnitZ;
                return Vector3.Transform(forward, properties.orientation);
            }
        }

        /// <summary>
        /// The orientation as pitch (X), yaw (Y) and roll (Z) in degrees, the angles SetOrientation
        /// takes as yaw, pitch and roll.
        /// </summary>
        public Vector3 Rotation
        {
            get
            {
                var euler = MathUtils.ToEuler(properties.orientation);
                return new Vector3(MathUtil.RadiansToDegrees(euler.X), MathUtil.RadiansToDegrees(euler.Y), MathUtil.RadiansToDegrees(euler.Z));
            }
        }

        /// <summary>
        /// Turns the camera by yaw, pitch and roll, all in degrees, and drops any custom view.
        /// </summary>
        public void SetOrientation(float yaw, float pitch, float roll)
        {
            properties.orientation = Quaternion.RotationYawPitchRoll(MathUtil.DegreesToRadians(yaw), MathUtil.DegreesToRadians(pitch), MathUtil.DegreesToRadians(roll));
            properties.useCustomView = false;
        }

        /// <summary>
        /// Turns the camera to look along direction, with up giving the roll, and drops any custom
        /// view.
        /// </summary>
        public void SetDirection(Vector3 direction, Vector3 up)
        {
            // The rotation part of a view matrix is the inverse, that is the transpose, of the
            // camera's own rotation.
            var view = properties.handedness == Handedness.Right
                ? Matrix.LookAtRH(Vector3.Zero, direction, up)
                : Matrix.LookAtLH(Vector3.Zero, direction, up);
            properties.orientation = Quaternion.RotationMatrix(Matrix.Transpose(view));
            properties.useCustomView = false;
        }

        /// <summary>
        /// Looks from the current position at target; set the position first.
        /// </summary>
        public void SetInterest(Vector3 target, Vector3 up)
        {
            SetDirection(target - properties.position, up);
        }

        public void SetCustomView(Matrix view)
        {
            properties.customView = view;
            properties.useCustomView = true;
        }

        public void SetCustomProjection(Matrix projection, float nearPlane, float farPlane)
        {
            properties.customProjection = projection;
            properties.useCustomProjection = true;
            properties.nearPlane = nearPlane;
            properties.farPlane = farPlane;
        }

        public Matrix ViewMatrix
        {
            get
            {
                if (properties.useCustomView)
                    return properties.customView;
                return Matrix.Invert(Matrix.RotationQuaternion(properties.orientation) * Matrix.Translation(properties.position));
            }
        }

        public Matrix ProjectionMatrix
        {
            get
            {
                if (properties.useCustomProjection)
                    return properties.customProjection;

                bool right = properties.handedness == Handedness.Right;
                Matrix projection;
                if (properties.orthographic)
                {
                    projection = right
                        ? Matrix.OrthoRH(properties.orthoWidth, properties.orthoHeight, properties.nearPlane, properties.farPlane)
                        : Matrix.OrthoLH(properties.orthoWidth, properties.orthoHeight, properties.nearPlane, properties.farPlane);
                }
                else
                {
                    float fov = MathUtil.DegreesToRadians(properties.fieldOfView);
                    projection = right
                        ? Matrix.PerspectiveFovRH(fov, properties.aspectRatio, properties.nearPlane, properties.farPlane)
                        : Matrix.PerspectiveFovLH(fov, properties.aspectRatio, properties.nearPlane, properties.farPlane);
                }
                // The shift is added to x and y in clip space scaled by w, so it moves the image
                // by the same amount in device units for both lenses.
                if (properties.lensShift != Vector2.Zero)
                    projection *= Matrix.Translation(properties.lensShift.X, properties.lensShift.Y, 0);
                return projection;
            }
        }

        public BoundingFrustum Frustum => new BoundingFrustum(ViewMatrix * ProjectionMatrix);

        /// <summary>
        /// The shader data of this camera, with the matrices transposed for the shaders.
        /// </summary>
        public CameraConstantBuffer CameraConstantBuffer
        {
            get
            {
                var data = new CameraConstantBuffer();
                SetConstantBuffer(ref data, true);
                return data;
            }
        }

        /// <summary>
        /// Fills data from this camera; transpose turns the row-major matrices into the column-major
        /// order HLSL constant buffers use by default. The position is taken from the view, so a
        /// custom view reports where it really looks from.
        /// </summary>
        public void SetConstantBuffer(ref CameraConstantBuffer data, bool transpose)
        {
            var view = ViewMatrix;
            var projection = ProjectionMatrix;
            var viewProjection = view * projection;
            var inverseView = Matrix.Invert(view);

            data.View = view;
            data.Projection = projection;
            data.ViewProjection = viewProjection;
            data.InverseView = inverseView;
            data.InverseProjection = Matrix.Invert(projection);
            data.InverseViewProjection = Matrix.Invert(viewProjection);
            if (transpose)
            {
                data.View.Transpose();
                data.Projection.Transpose();
                data.ViewProjection.Transpose();
                data.InverseView.Transpose();
                data.InverseProjection.Transpose();
                data.InverseViewProjection.Transpose();
            }
            data.CameraPosition = inverseView.TranslationVector;
            data.NearPlane = properties.nearPlane;
            data.FarPlane = properties.farPlane;
        }
    }
}
