using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics.Interop
{
    /// <summary>
    /// The camera data as shaders read it from their camera constant buffer: six matrices, then the
    /// camera position with the near plane, then the far plane padded to a full 16-byte row.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraConstantBuffer
    {
        public Matrix View;
        public Matrix Projection;
        public Matrix ViewProjection;
        public Matrix InverseView;
        public Matrix InverseProjection;
        public Matrix InverseViewProjection;
        public Vector3 CameraPosition;
        public float NearPlane;
        public float FarPlane;
        Vector3 padding;
    }
}
