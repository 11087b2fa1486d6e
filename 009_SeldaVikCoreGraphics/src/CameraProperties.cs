namespace SeldaVik.Core.Graphics
{
    using SharpDX;

    /// <summary>
    /// Everything a Camera holds, as one value: copying it copies the whole camera state. Angles
    /// are in degrees; the orientation turns the camera's local axes into world axes.
    /// </summary>
    public struct CameraProperties
    {
        public Vector3 position;
        public Quaternion orientation;
        public float fieldOfView;
        public float aspectRatio;
        public bool autoAspectRatio;
        public float nearPlane;
        public float farPlane;
        public bool orthographic;
        public float orthoWidth;
        public float orthoHeight;
        public Vector2 lensShift;
        public Handedness handedness;
        public Vector4 cocFactors;
        public bool useCustomView;
        public Matrix customView;
        public bool useCustomProjection;
        public Matrix customProjection;
        public bool UseCustomRenderSize;
        public Size2 CustomRenderSize;
    }
}
