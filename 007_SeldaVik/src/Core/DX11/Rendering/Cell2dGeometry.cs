/*
 * Turns a TriangleNet Voronoi diagram into four immutable GPU structured buffers: vertex
 * positions, and a flattened cell topology made of per-cell offsets, per-cell counts and one array
 * of vertex IDs. Build fills all four at once. It must run before VertexCount, the buffer getters
 * or Dispose are used, since each of those reads fields that Build sets. Consumers address cell
 * i's vertices as the data entries from offset[i] through offset[i] + count[i] - 1.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Geometry;
using TriangleNet.Tools;

namespace SeldaVik.Core.DX11.Rendering
{
    public class Cell2dGeometry : ICell2dGeometryContainer, IDisposable 
    {
        private readonly RenderDevice device;

        public Cell2dGeometry(RenderDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
            this.device = device;
			
        }

        private DX11StructuredBuffer positionBuffer;
        private DX11StructuredBuffer cellPointOffsetBuffer;
        private DX11StructuredBuffer cellPointCountBuffer;
        private DX11StructuredBuffer cellDataBuffer;

        public DX11StructuredBuffer PositionBuffer { get { return this.positionBuffer; } }
        public DX11StructuredBuffer CellPointOffsetBuffer { get { return this.cellPointOffsetBuffer; } }
        public DX11StructuredBuffer CellPointCountBuffer { get { return this.cellPointCountBuffer; } }
        public DX11StructuredBuffer CellDataBuffer { get { return this.cellDataBuffer; } }

        public void Build(IVoronoi voronoi)
        {
            // Positions keep the order of voronoi.Points, and Z is fixed at 0 because the input is
            // planar X/Y data.
            SharpDX.Vector3[] vertices = new SharpDX.Vector3[voronoi.Points.Length];

            int index = 0;
            foreach (var point in voronoi.Points) {
                vertices[index] = new SharpDX.Vector3((float)point.X, (float)point.Y, 0.0f);
                index++;
            }
			positionBuffer = DX11StructuredBuffer.CreateImmutable(device, vertices);
			
			uint[] cellOffset = new uint[voronoi.Regions.Count];
			uint[] cellCount = new uint[voronoi.Regions.Count];

            var cellIdx = new List<uint>();
			// Running prefix sum of the counts: regions with 5, 3 and 6 vertices get offsets 0, 5
			// and 8, and the data array ends with 14 entries.
			uint offset = 0;
			for (int i = 0; i < voronoi.Regions.Count; i++)
            {
				VoronoiRegion cell = voronoi.Regions[i];
				cellOffset[i] = offset;
				cellCount[i] = (uint)cell.Vertices.Count;
                // Stores each region vertex's ID cast to uint rather than a copy of its position.
                cellIdx.AddRange(cell.Vertices.Select(pt => (uint)pt.ID));
				offset += cellCount[i];
			}
			cellPointCountBuffer = DX11StructuredBuffer.CreateImmutable(device, cellCount);
			cellPointOffsetBuffer = DX11StructuredBuffer.CreateImmutable(device, cellOffset);
			cellDataBuffer = DX11StructuredBuffer.CreateImmutable(device, cellIdx.ToArray());
        }

        public void Dispose()
        {
            positionBuffer.Dispose();
            cellDataBuffer.Dispose();
            cellPointCountBuffer.Dispose();
            cellPointOffsetBuffer.Dispose();
        }

        public int VertexCount { get { return positionBuffer.ElementCount; } }
    }
}
