/*
 * Extends IVertexTableReader with direct access to its Int3 connection table.
 */
using SharpDX;

namespace SeldaVik.Core.DX11.Geometry
{
    public interface IVertexTableDataReader : IVertexTableReader
    {
        Int3[] ConnectionTable { get; }

    }
}
