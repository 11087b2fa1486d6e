/*
 * Declares a lookup of the Int3 triangles that touch a given vertex.
 */
using System.Collections.Generic;
using SharpDX;
using FeralTic.Types;

namespace SeldaVik.Core.DX11.Geometry
{
   public interface IVertexTriangleReader
    {
        IEnumerable<Int3> GetTriangles(int vertexID);
    }
}
