/*
 * Exposes a vertex connection table as an array of Int3 entries.
 */
using SharpDX;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexTableDataReader
    {
        Int3[] ConnectionTable { get; }
    }
}
