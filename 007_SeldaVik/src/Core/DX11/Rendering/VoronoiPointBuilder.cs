/*
 * Returns one transposed translation matrix per Voronoi vertex of generated 2D points, placed at z
 * = 0 for instancing. The points are triangulated with TriangleNet before the unbounded Voronoi
 * diagram is built. A missing generator or fewer than three points returns an empty list. An
 * exception while building or reading the diagram returns what was collected up to that point.
 */
namespace SeldaVik.Core.DX11.Rendering {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using SeldaVik.API;
    using SeldaVik.DX11;
    using FeralTic.DX11;
    using SharpDX.Direct3D11;
    using SharpDX;
    using TriangleNet.Geometry;
    public class VoronoiPointBuilder{
        IPointGenerator2 generator;
        public VoronoiPointBuilder() {

        }
        public void SetGenerator(IPointGenerator2 generator) {
            this.generator = generator;
        }
        public List<Matrix> Construct() {
            List<Matrix> outp = new List<Matrix>();
            if(this.generator == null) {
                return outp;
            }

            TriangleNet.Geometry.InputGeometry geometry = new TriangleNet.Geometry.InputGeometry();
            List<Vector2> points = this.generator.Generate();
            if(points.Count < 3) {
                return outp;
            }

            foreach (Vector2 v in points) {
                geometry.AddPoint(v.X, v.Y);
            }

            TriangleNet.Mesh mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);
            try {
                TriangleNet.Tools.IVoronoi voronoi = new TriangleNet.Tools.Voronoi(mesh);


                // Iterates the diagram's own vertices, where region edges meet, not the input
                // points.
                foreach (TriangleNet.Geometry.Point p in voronoi.Points) {
                    Matrix mtx = Matrix.Translation((float)p.X, (float)p.Y, 0);
                    mtx.Transpose();
                    outp.Add(mtx);
                }
                return outp;
            } catch {
                return outp;
            }
        }
    }
}
