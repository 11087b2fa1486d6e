/*
 * Stores a camera's near and far planes and its view, projection and combined matrices as plain
 * settable values. Each inverse is computed from the stored matrix on every read.
 */
using SharpDX;


namespace EvveTo
{
    public class CameraObject : ICameraObject
    {
        public float NearPlane { get; set; }
        public float FarPlane { get; set; }

        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        /// <summary>
        /// Stored on its own and never derived from View and Projection, so callers keep it in
        /// step.
        /// </summary>
        public Matrix ViewProjection { get; set; }
        public Matrix InverseView
        { get { return Matrix.Invert(View); } }

        public Matrix InverseProjection
        { get { return Matrix.Invert(Projection); } }

        public Matrix InverseViewProjection
        { get { return Matrix.Invert(ViewProjection); } }

    }
}
