using FeralTic.DX11;
using SharpDX;
using System.Collections.Generic;
using TriangleNet;
using TriangleNet.Geometry;
using TriangleNet.Tools;

namespace SeldaVik.Core.DX11
{
    public class Cell2dGeometryBuilder
    {
        private Rendering.IPointGenerator2 generator;

        public void SetGenerator(Rendering.IPointGenerator2 generator) 
        {
            this.generator = generator;
        }

        /// <summary>
        /// SetGenerator must be called first; the points are triangulated, the Voronoi diagram
        /// built from that, then uploaded. Fewer than three points give null.
        /// </summary>
        public Rendering.Cell2dGeometry Construct(RenderDevice device)
        {
			InputGeometry geom = new InputGeometry();

			List<Vector2> positions = this.generator.Generate();
            if (positions.Count < 3) {
                return null;
            }

            for (int i = 0; i < positions.Count; i++) {
                geom.AddPoint(positions[i].X, positions[i].Y);
            }

			Mesh triangle = new Mesh();
			triangle.Triangulate(geom);
			IVoronoi voronoi = new Voronoi(triangle);
			var builder = new Rendering.Cell2dGeometry(device);
            builder.Build(voronoi);
            return builder;
        }
    }
}
