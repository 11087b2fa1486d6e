// Stand-in for FeralTic's Pos4Norm3Tex2Vertex (the FeralTic DX11 layer, see README.md): a vertex
// of a float4 position, a float3 normal and a float2 texture coordinate, with its input layout.
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Geometry
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Pos4Norm3Tex2Vertex
    {
        public Vector4 Position;
        public Vector3 Normals;
        public Vector2 TexCoords;

        /// <summary>Bytes a vertex.</summary>
        public static int VertexSize { get { return 36; } }

        public static InputElement[] Layout
        {
            get
            {
                return new[]
                {
                    new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
                    new InputElement("NORMAL", 0, Format.R32G32B32_Float, 16, 0),
                    new InputElement("TEXCOORD", 0, Format.R32G32_Float, 28, 0)
                };
            }
        }
    }
}
