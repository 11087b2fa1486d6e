/*
 * Declares a lookup that returns the vertices linked to a vertex, by ID.
 */
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexConnectionReader
    {
        IEnumerable<Int32> GetVertices(Int32 vertexID);
    }
}
