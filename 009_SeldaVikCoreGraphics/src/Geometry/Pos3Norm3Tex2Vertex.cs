/*
 * Vertex layout of position, normal and texture coordinate; VertexSize gives its marshalled byte
 * size for sizing buffers.
 */
using SharpDX;
using SharpDX.Mathematics;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics.Geometry;

public struct Pos3Norm3Tex2Vertex
{
    public Vector3 Position;
    public Vector3 Normal;
    public Vector2 TexCoord;

    public static int VertexSize => Marshal.SizeOf<Pos3Norm3Tex2Vertex>();
}
