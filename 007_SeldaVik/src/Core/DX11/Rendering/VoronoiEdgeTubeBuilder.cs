/*
 * Converts each edge of each Voronoi region of generated 2D points into one transform matrix, for
 * placing an instanced tube along that edge. The points are triangulated with TriangleNet, the
 * unbounded Voronoi diagram is built, and region outlines are closed into edge lists. Each matrix
 * is transposed before it is returned. A missing generator, fewer than three points, or an
 * exception yields the matrices gathered so far, possibly none.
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

    public class VoronoiEdgeTubeBuilder{
        IPointGenerator2 generator;
        public VoronoiEdgeTubeBuilder() {

        }
        public void SetGenerator(IPointGenerator2 generator) {
            this.generator = generator;
        }
        public List<Matrix> Construct() {
            List<Matrix> outp = new List<Matrix>();
            if (this.generator == null)
            {
                return outp;
            }

            TriangleNet.Geometry.InputGeometry geometry = new TriangleNet.Geometry.InputGeometry();
            List<Vector2> points = this.generator.Generate();
            if (points.Count < 3)
            {
                return outp;
            }

            foreach (Vector2 v in points)
            {
                geometry.AddPoint(v.X, v.Y);
            }

            TriangleNet.Mesh mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);

            Vector3 n = new Vector3(0, 0, -1);
            Vector2 tc = new Vector2(0, 0);
            try {
                TriangleNet.Tools.IVoronoi voronoi = new TriangleNet.Tools.Voronoi(mesh);
                foreach (var region in voronoi.Regions) {
                    List<Tuple<Vector3, Vector3>> edges = new List<Tuple<Vector3, Vector3>>();
                    List<Vector3> vecs = new List<Vector3>();
                    foreach(var point in region.Vertices) {
                        Vector3 vertex = new Vector3((float)point.X, (float)point.Y, 0);
                        vecs.Add(vertex);
                    }
                    for(int i=0;i<vecs.Count-1;i++) {
                        edges.Add(new Tuple<Vector3, Vector3>(vecs[i], vecs[i + 1]));
                    }
                    // Closing edge from the last vertex back to the first, so a region of k
                    // vertices yields k edges.
                    edges.Add(new Tuple<Vector3, Vector3>(vecs[vecs.Count - 1], vecs[0]));

                    foreach (var edge in edges) {

                        Matrix vx = Matrix.Translation(edge.Item1);
                        Vector3 d = edge.Item2 - edge.Item1;
                        float l = d.Length();
                        d.Normalize();
                        Vector3 x = Vector3.Cross(Vector3.Up, d);
                        x.Normalize();
                        // Rotation angle between Up and the edge direction, about their cross
                        // product. An edge from (0,0,0) to (3,0,0) gives length 3, axis (0,0,-1)
                        // and angle pi/2.
                        float agl = (float)Math.Acos(Vector3.Dot(d, Vector3.Up));
                        // SharpDX multiplies row vectors, so the final matrix applies these steps
                        // in reverse order of writing. First it shifts Y by 0.5, then scales Y by
                        // the edge length, then rotates, then translates to the edge start.
                        vx = Matrix.RotationAxis(x, agl) * vx;
                        vx = Matrix.Scaling(1, l, 1) * vx;
                        vx = Matrix.Translation(0, 0.5f, 0) * vx;
                        // Transposed so the matrix is stored column-major.
                        vx.Transpose();
                        outp.Add(vx);
                    }
                }
              return outp;
            }catch(Exception) {
                return outp;
            }
        }
    }
    
}
