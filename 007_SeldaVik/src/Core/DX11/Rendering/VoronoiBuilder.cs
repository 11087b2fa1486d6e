/*
 * Turns 2D points from point generators into flat triangle meshes in the z = 0 plane. The normal
 * is (0, 0, -1) and texture coordinates are zero. VoronoiBuilder gathers points from every
 * generator, triangulates them with TriangleNet, derives Voronoi regions, and emits each region as
 * a triangle fan around its vertex average. DelaunayBuilder takes a single generator and emits the
 * triangulation itself. Both report geometry only through the appendVertex and appendIndex
 * callbacks and produce nothing when there are no generators or fewer than three points.
 */
namespace SeldaVik.Core.DX11.Rendering {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SharpDX.Direct3D11;
    using FeralTic.DX11;
    using FeralTic.DX11.Geometry;
    using SeldaVik.Core.Graphics.Geometry;
    using SharpDX;
    using TriangleNet.Geometry;


    public class VoronoiBuilder : IGeometryBuilder {
        /// <summary>
        /// Stored by reference and enumerated again on every Construct. A generator set here is
        /// re-run each time.
        /// </summary>
        IEnumerable<IPointGenerator2> generator;

        /// <summary>
        /// Reused across Construct calls and cleared at the start of each one, so it holds only the
        /// points of the latest build.
        /// </summary>
        private List<Vector2> points = new List<Vector2>(1024);

        public VoronoiBuilder() {

        }

        public void SetGenerator(IPointGenerator2 generator) {
            SetGenerators(new IPointGenerator2[] { generator });
        }

        public void SetGenerators(IEnumerable<IPointGenerator2> generator) {
            this.generator = generator;
        }

        public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex) {
            if (this.generator == null) {
                return;
            }

            TriangleNet.Geometry.InputGeometry geometry = new TriangleNet.Geometry.InputGeometry();
            points.Clear();
            foreach(var gen in generator) {
                points.AddRange(gen.Generate());
            }
            // Below three points there is nothing to triangulate, and no callbacks are invoked.
            if (points.Count < 3) {
                return;
            }

            for (int i = 0; i < points.Count; i++) {
                var v = points[i];
                geometry.AddPoint(v.X, v.Y);
            }

            TriangleNet.Mesh mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);

            int index = 0;
            Vector3 n = new Vector3(0, 0, -1);
            Vector2 tc = new Vector2(0, 0);

            TriangleNet.Tools.IVoronoi voronoi;


            // Tries BoundedVoronoi with false, then with true, then an unbounded Voronoi. Only if
            // all three constructors throw does the last exception propagate.
            try {
            voronoi = new TriangleNet.Tools.BoundedVoronoi(mesh,false);
            }catch {

                try
                {
                    voronoi = new TriangleNet.Tools.BoundedVoronoi(mesh,true);
                }
                catch
                {
                    try
                    {
                        voronoi = new TriangleNet.Tools.Voronoi(mesh);
                    }
                    catch
                    {
                       
                        throw;
                    }
                }
            }


            foreach (var region in voronoi.Regions) {
                    int count = region.Vertices.Count;
                    Vector3 avg = Vector3.Zero;
                    List<Vector3> vectices = new List<Vector3>();
                    foreach (var point in region.Vertices) {
                        Vector3 vertex = new Vector3((float)point.X, (float)point.Y, 0);
                        avg += vertex;
                        vectices.Add(vertex);
                    }

                    // The vertex average becomes the fan centre. A square with corners (0,0),
                    // (2,0), (2,2) and (0,2) has its centre at (1,1).
                    float invc = 1.0f / count;
                    Vector3 cv = avg * invc;
                    appendVertex(cv, n, tc);

                    foreach (var vertex in vectices) {
                        Vector3 vn = vertex;
                        appendVertex(vn, n, tc);
                    }
                    // Emits count - 1 triangles over consecutive rim vertices. A region of 4
                    // vertices with base b gives (b,b+1,b+2), (b,b+2,b+3) and (b,b+3,b+4).
                    for (int i = 0; i < (count - 1); i++) {
                        appendIndex(new Int3(index, index + i + 1, index + i + 2));
                    }

                    // Closes the fan from the last rim vertex back to the first. With 4 vertices
                    // this is (b,b+4,b+1).
                    appendIndex(new Int3(index, index + vectices.Count, index + 1));
                    // Each region used count rim vertices plus one centre, so the base index
                    // advances by count + 1.
                    index += count;
                    index += 1;
            }
        }
    }

    public class DelaunayBuilder : IGeometryBuilder {
        IPointGenerator2 generator;
        public DelaunayBuilder() {

        }
        public void SetGenerator(IPointGenerator2 generator) {
            this.generator = generator;
        }
        /// <summary>
        /// Triangle corner ids are emitted directly as indices, so they refer to the vertex stream
        /// emitted from mesh.Vertices in enumeration order.
        /// </summary>
        public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex) {
            if (this.generator == null) {
                return;
            }

            TriangleNet.Geometry.InputGeometry geometry = new TriangleNet.Geometry.InputGeometry();
            List<Vector2> points = this.generator.Generate();
            if (points.Count < 3) {
                return;
            }

            for (int i = 0; i < points.Count; i++) {
                var v = points[i];
                geometry.AddPoint(v.X, v.Y);
            }

            TriangleNet.Mesh mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);

            int index = 0;
            Vector3 n = new Vector3(0, 0, -1);
            Vector2 tc = new Vector2(0, 0);

            foreach (var vert in mesh.Vertices) {
                appendVertex(new Vector3((float)vert.X, (float)vert.Y, 0), n, tc);
            }

            foreach (var tri in mesh.Triangles) {
                // P1 and P2 are swapped, which reverses the winding of each TriangleNet triangle.
                appendIndex(new Int3(tri.P0, tri.P2, tri.P1));
            }
        }
    }
}
