/*
 * Holds a camera's view and projection matrices and its near and far distances. Setting either
 * matrix through its property recomputes the cached view-projection product; Reset restores
 * identity matrices, and Clone copies every field, including that product.
 */
namespace SeldaVik.DX11
{
    using SharpDX;
    
    public class CameraSettings
    {
        Matrix view;
        Matrix proj;
        Matrix viewproj;

        public CameraSettings()
        {
            Reset();
        }

        public void Reset()
        {
            Near = 0.1f;
            Far = 200f;
            view = Matrix.Identity;
            proj = Matrix.Identity;
            viewproj = Matrix.Identity;
        }

        public Matrix View { get { return view; } set { view = value; Invalidate(); } }
        /// <summary>
        /// Inverting the view matrix gives the camera-to-world transform, and its translation is
        /// the camera's position in world space.
        /// </summary>
        public Vector3 Position { get { return Matrix.Invert(view).TranslationVector; } }
        public Matrix Projection { get { return proj; } set { proj = value; Invalidate(); } }

        private void Invalidate()
        {
            // SharpDX matrices apply left to right, so the view is applied before the projection.
            viewproj = view * proj;
        }

        public Matrix ViewProjection { get { return viewproj; } }
        public float Near { get; set; }
        public float Far { get; set; }

        public CameraSettings Clone()
        {
            return new CameraSettings()
            {
                Far = this.Far,
                Near = this.Near,
                view = this.view,
                proj = this.proj,
                viewproj = this.viewproj
            };
        }
    }
}
