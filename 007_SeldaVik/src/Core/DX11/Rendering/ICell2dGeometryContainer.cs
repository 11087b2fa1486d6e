/*
 * Holds 2D cell geometry as structured GPU buffers: positions, per-cell point offsets and counts,
 * and cell data, plus the vertex count.
 */
using FeralTic.DX11.Resources;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface ICell2dGeometryContainer
    {
        int VertexCount { get; }

       
        DX11StructuredBuffer PositionBuffer { get; }
        DX11StructuredBuffer CellPointOffsetBuffer { get; }
        DX11StructuredBuffer CellPointCountBuffer { get; }
        DX11StructuredBuffer CellDataBuffer { get; }
    }
}
