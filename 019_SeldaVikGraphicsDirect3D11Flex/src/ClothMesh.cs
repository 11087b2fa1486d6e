/*
 * Turns a triangle list into cloth constraints. The constructor adds a stretch constraint for each
 * triangle edge. Where a later triangle also contains that edge, it adds a bend constraint between
 * the vertices GetOppositeVertex returns for the two triangles. ComputeVolume separately derives a
 * volume term and a scale factor from the same vertices and indices, and its results are zero
 * until it has run.
 */
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class ClothMesh
    {
        private readonly Vector3[] vertices;
        private readonly Int3[] indices;

        private int mNumVertices;

        /// <summary>
        /// Both stay zero until ComputeVolume runs.
        /// </summary>
        private float restVolume;
        private float constraintScale;

        public float RestVolume => restVolume;
        public float ConstraintScale => constraintScale;
        public bool IsInflatable { get; set; }

        public StructList<ClothConstraint> constraints = new StructList<ClothConstraint>();

        public ClothMesh(Vector3[] vertices, Int3[] indices)
        {
            this.vertices = vertices;
            this.indices = indices;

            mNumVertices = vertices.Length;

            // edges gets three entries per triangle in order, so edges[3k] to edges[3k + 2] belong
            // to triangle k, and triangles[k] is built from indices[k].
            List<Edge> edges = new List<Edge>();
            List<Triangle> triangles = new List<Triangle>();

            for (var i = 0; i < indices.Length; i++)
            {
                var edge0 = new Edge(indices[i].X, indices[i].Y);
                var edge1 = new Edge(indices[i].Y, indices[i].Z);
                var edge2 = new Edge(indices[i].Z, indices[i].X);

                // If any AddTri fails, the constructor returns before the second loop, so
                // constraints stays empty rather than partly built.
                if (edge0.AddTri(i) == false)
                    return;

                if (edge1.AddTri(i) == false)
                    return;

                if (edge2.AddTri(i) == false)
                    return;

                edges.Add(edge0);
                edges.Add(edge1);
                edges.Add(edge2);

                triangles.Add(new Triangle(indices[i]));
            }

            for (var i = 0; i < edges.Count; ++i)
            {
                var edge = edges[i];
                var constraint = new ClothConstraint
                {
                    Index0 = edge.vertices0,
                    Index1 = edge.vertices1,
                    Kind = ClothConstraintKind.Stretch
                };

                constraints.Add(constraint);

                // Only a triangle after edge.tris0 is matched, and the tris1 == -1 test stops
                // after the first match, so each edge entry yields at most one bend constraint.
                for (var j = 0; j < triangles.Count; j++)
                {
                    var triangle = triangles[j];

                    if (triangle.FindEdge(edge) && j > edge.tris0 && edge.tris1 == -1)
                    {
                        edge.tris1 = j;

                        edges [i] = edge;

                        var oppositeIndex0 = triangles [edge.tris0].GetOppositeVertex (edge);
                        var oppositeIndex1 = triangle.GetOppositeVertex (edge);

                        var bendConstraint = new ClothConstraint
                        {
                            Index0 = oppositeIndex0,
                            Index1 = oppositeIndex1,
                            Kind = ClothConstraintKind.Bend
                        };

                        constraints.Add(bendConstraint);
                    }
                }
            }
        }

        public void ComputeVolume()
        {
            restVolume = 0.0f;
            constraintScale = 0.0f;

            Vector3[] pressureGradients = new Vector3[vertices.Length];

            for (var i = 0; i < indices.Length; ++i)
            {
                var v0 = vertices[indices[i].X];
                var v1 = vertices[indices[i].Y];
                var v2 = vertices[indices[i].Z];

                // The cross product's length is twice the triangle area. Example: v0=(0,0,1),
                // v1=(1,0,1) and v2=(0,1,1) give normal (0,0,1) and a contribution of dot(v0,
                // normal) = 1.
                var normal = Vector3.Cross(v1 - v0, v2 - v0);
                var pressureGradientContrib = Vector3.Dot(v0, normal);

                restVolume += pressureGradientContrib;

                // Each vertex adds up the normals of every triangle that uses it; in the example
                // each of the three vertices gets (0,0,1).
                pressureGradients[indices[i].X] += normal;
                pressureGradients[indices[i].Y] += normal;
                pressureGradients[indices[i].Z] += normal;
            }

            for (var i = 0; i < vertices.Length; ++i)
            {
                constraintScale += Vector3.Dot(pressureGradients[i], pressureGradients[i]);
            }

            // This is the reciprocal of the summed squared gradient lengths: the example's three
            // unit gradients sum to 3, giving 1/3.
            constraintScale = 1.0f / constraintScale;
        }
    }

}
