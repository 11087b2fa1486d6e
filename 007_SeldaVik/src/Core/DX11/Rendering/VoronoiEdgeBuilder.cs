/*
 * Emits the outlines of the Voronoi regions of generated 2D points as vertex pairs, one pair per
 * edge, in the z = 0 plane. No indices are appended. Points are triangulated with TriangleNet
 * before the unbounded Voronoi diagram is built.
 */
namespace SeldaVik.Core.DX11.Rendering {
    using System;
    using System.Collections.Generic;
    using SharpDX.Direct3D11;
    using FeralTic.DX11;
    using FeralTic.DX11.Geometry;
    using SeldaVik.Core.Graphics.Geometry;
    using SharpDX;
    using TriangleNet.Geometry;


    public class VoronoiEdgeBuilder : IGeometryBuilder {
        IPointGenerator2 generator;
        public VoronoiEdgeBuilder() {

        }
        public void SetGenerator(IPointGenerator2 generator) {
            this.generator = generator;
        }
        public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex) {
            if (this.generator == null) {
                return;
            }

            TriangleNet.Geometry.InputGeometry geometry = new TriangleNet.Geometry.InputGeometry();
            List<Vector2> points = this.generator.Generate();
            if (points.Count < 3) {
                return;
            }

            foreach (Vector2 v in points) {
                geometry.AddPoint(v.X, v.Y);
            }

            TriangleNet.Mesh mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);

            int index = 0;
            Vector3 n = new Vector3(0, 0, -1);
            Vector2 tc = new Vector2(0, 0);
            try {
                TriangleNet.Tools.IVoronoi voronoi = new TriangleNet.Tools.Voronoi(mesh);
                foreach (var region in voronoi.Regions) {
                    int count = region.Vertices.Count;
                    Vector3 avg = Vector3.Zero;
                    List<Vector3> vectices = new List<Vector3>();
                    foreach (var point in region.Vertices) {
                        Vector3 vertex = new Vector3((float)point.X, (float)point.Y, 0);
                        avg += vertex;
                        vectices.Add(vertex);
                    }

                    // Pairs each rim vertex with the next one. A triangle region v0, v1, v2 emits
                    // (v0,v1) and (v1,v2) here.
                    for (int i = 0; i < vectices.Count - 1; i++) {
                        appendVertex(vectices[i], n, tc);
                        appendVertex(vectices[i + 1], n, tc);
                    }
                    // The closing pair runs from the last vertex back to the first. For the
                    // triangle example this adds (v2,v0), giving 6 vertices in total.
                    appendVertex(vectices[vectices.Count - 1], n, tc);
                    appendVertex(vectices[0], n, tc);
                }
            }catch(Exception) {
            }
        }
    }
}
