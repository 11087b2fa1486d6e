/*
 * Camera matrices grouped in one struct: view, projection, view-projection, and the inverse of
 * each.
 */
using SharpDX;

namespace SeldaVik.DX11.SceneGraph
{
    public struct CameraCBuffer
    {
        public Matrix View;
        public Matrix Projection;
        public Matrix ViewProjection;
        public Matrix InverseView;
        public Matrix InverseProjection;
        public Matrix InverseViewProjection;
    }
}
