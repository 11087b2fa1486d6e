/*
 * Declares a per-vertex enumeration of Int3 triangles, keyed by vertex ID.
 */
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexTriangleReader
    {
        IEnumerable<Int3> GetTriangles(Int32 vertexID);
    }
}
