/*
 * Declares a source of the vertices connected to a given vertex ID.
 */
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexConnectionReader
    {
        IEnumerable<int> GetVertices(int vertexID);
    }
}
