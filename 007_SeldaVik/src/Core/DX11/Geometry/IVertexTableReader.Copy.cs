/*
 * Looks up the offset and count pair stored for a given vertex ID.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexTableReader
    {
        OffsetCountPair Read(Int32 vertexID);
    }
}
