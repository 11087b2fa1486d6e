// Stand-in for FeralTic's Pos3Norm3Vertex (the FeralTic DX11 layer, see README.md): a vertex of a
// float3 position and a float3 normal, with its input layout.
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Geometry
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Pos3Norm3Vertex
    {
        public Vector3 Position;
        public Vector3 Normals;

        /// <summary>Bytes a vertex.</summary>
        public static int VertexSize { get { return 24; } }

        public static InputElement[] Layout
        {
            get
            {
                return new[]
                {
                    new InputElement("POSITION", 0, Format.R32G32B32_Float, 0, 0),
                    new InputElement("NORMAL", 0, Format.R32G32B32_Float, 12, 0)
                };
            }
        }
    }
}
