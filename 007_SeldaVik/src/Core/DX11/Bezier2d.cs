/*
 * Describes a flat patch primitive whose vertex grid is bent by a two-dimensional Bezier patch,
 * and builds its indexed triangle mesh on a render device. Initialize reads only the tessellation
 * from a property dictionary, so the control grid size and ControlPoints must be set through their
 * properties first. GetGeometry samples the patch at ResolutionX by ResolutionY points and passes
 * each sample's shifted control points to EvaluateBezier. GetHelpers lays the same control points
 * out on the unit square, with rows running top to bottom.
 */
using SeldaVik.Core.Maths;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.DX11
{
    public class Bezier2d : AbstractPrimitiveDescriptor
    {
        /// <summary>
        /// Stored row by row with X varying fastest; GetHelpers, GetGeometry and EvaluateBezier
        /// read it in that order and need at least ControlResolutionX times ControlResolutionY
        /// entries.
        /// </summary>
        private Vector2[] controlpoints;
        private int controlresolutionx;
        private int controlresolutiony;
        private int resolutionx;
        private int resolutiony;

        public Bezier2d()
        {
            // Two per axis is the smallest count for which the step divisors (count - 1) in
            // GetHelpers and GetGeometry are not zero.
            ResolutionX = 2;
            ResolutionY = 2;
            ControlResolutionX = 2;
            ControlResolutionY = 2;
        }

        public Vector2[] ControlPoints
        {
            get { return controlpoints; }
            set { controlpoints = value; }
        }

        public int ControlResolutionX
        {
            get { return controlresolutionx; }
            set { controlresolutionx = value; }
        }

        public int ControlResolutionY
        {
            get { return controlresolutiony; }
            set { controlresolutiony = value; }
        }

        public int ResolutionX
        {
            get { return resolutionx; }
            set { resolutionx = value; }
        }

        public int ResolutionY
        {
            get { return resolutiony; }
            set { resolutiony = value; }
        }


        public override string PrimitiveType
        {
            get { return "BezierPatch2d"; }
        }

        /// <summary>
        /// The dictionary must hold both keys as boxed int values, because the unboxing cast fails
        /// on a missing key or on any other numeric type.
        /// </summary>
        public override void Initialize(Dictionary<string, object> properties)
        {
            ResolutionX = (int)properties["ResolutionX"];
            ResolutionY = (int)properties["ResolutionY"];
        }

        /// <summary>
        /// Adds to each control point its place on a regular grid centred on the origin: X runs
        /// from -0.5 to 0.5 along a row, and Y starts at 0.5 and drops by dy after each row. With a
        /// 3 by 3 control grid, dx and dy are 0.5, so the offsets are -0.5, 0 and 0.5 across and
        /// 0.5, 0 and -0.5 down.
        /// </summary>
        public Vector2[] GetHelpers()
        {
            int xcontrolres = ControlResolutionX;
            int ycontrolres = ControlResolutionY;

            Vector2[] helpers = new Vector2[xcontrolres * ycontrolres];

            float xcursor = -0.5f;
            float ycursor = 0.5f;

            float dx = 1.0f / (xcontrolres - 1.0f);
            float dy = 1.0f / (ycontrolres - 1.0f);

            int temp = 0;

            for (int i = 0; i < xcontrolres * ycontrolres; i++)
            {
                Vector2 vertex = ControlPoints[i];
                helpers[i] = new Vector2(vertex.X + xcursor, vertex.Y + ycursor);

                xcursor += dx;
                temp++;

                // The row wraps after xcontrolres entries.
                if (temp == xcontrolres)
                {
                    temp = 0;
                    xcursor = -0.5f;
                    ycursor -= dy;
                }
            }

            return helpers;
        }


        /// <summary>
        /// Vertices are emitted row by row from the bottom (Y from -0.5 upward) and left to right,
        /// so the vertex at column x and row y has index y * xres + x, which the index loop relies
        /// on.
        /// </summary>
        public override IDxGeometry GetGeometry(RenderDevice device)
        {
            int xres = ResolutionX;
            int yres = ResolutionY;

            int xcontrolres = ControlResolutionX;
            int ycontrolres = ControlResolutionY;

            List<Pos4Norm3Tex2Vertex> verts = new List<Pos4Norm3Tex2Vertex>();
            List<Vector3> controlverts = new List<Vector3>();


            var geometry = new DX11IndexedGeometry(device);

            geometry.Tag = this;
            geometry.PrimitiveType = "Bezier2d";

            // The grid spans one unit on each axis, so the step is 1 / (resolution - 1); with
            // ResolutionX 2, dx is 1 and the columns sit at -0.5 and 0.5.
            float width = 0.5f;
            float height = 0.5f;

            // plan is 1 unite large => 0.5
            float dx = (width / Convert.ToSingle(xres - 1)) * 2.0f;
            float dy = (height / Convert.ToSingle(yres - 1)) * 2.0f;

            float ycursor = -height;

            // One vertex value serves every sample: its normal faces -Z and is set once, while
            // TexCoords and Position are assigned before each Add.
            Pos4Norm3Tex2Vertex v = new Pos4Norm3Tex2Vertex();
            v.Normals = new Vector3(0.0f, 0.0f, -1.0f);


            // Construct primitive
            float xcursor = -0.5f;
            float ycursor2 = 0.5f;

            float dx2 = 1.0f / (xcontrolres - 1.0f);
            float dy2 = 1.0f / (ycontrolres - 1.0f);

            int temp = 0;

            // Copies the control points into controlverts with Z zero, keeping the same row-major
            // order.
            for (int i = 0; i < xcontrolres * ycontrolres; i++)
            {
                Vector2 vertex = ControlPoints[i];
                controlverts.Add(new Vector3(vertex.X, vertex.Y,0.0f));
                Vector2 helper = new Vector2(vertex.X + xcursor, vertex.Y + ycursor2);

                xcursor += dx2;
                temp++;

                if (temp == ycontrolres)
                {
                    temp = 0;
                    xcursor = -0.5f;
                    ycursor2 -= dy2;
                }
            }

            // Scratch array refilled for every sample, so controlverts itself stays unchanged.
            Vector3[] points = new Vector3[controlverts.Count];

            
            // apply bezier
            for (int y = 0; y < yres; y++)
            {
                float xcursor2 = -width;

                for (int x = 0; x < xres; x++)
                {
                    // U runs from 0 to 1 left to right, while V runs from 1 to 0 as the rows move
                    // up, so the top row gets V 0.
                    float u = ValueMap.MapClamp(x, 0, xres - 1, 0.0f, 1.0f);
                    float vcoord = ValueMap.MapClamp(y, 0, yres - 1, 1.0f, 0.0f);

                    v.TexCoords = new Vector2(u, vcoord);

                    // The basis degree is one less than the control count on that axis, for
                    // example 2 for a 3 by 3 control grid.
                    var basisu = BernsteinBasis.ComputeBasis(xcontrolres - 1, u);
                    var basisv = BernsteinBasis.ComputeBasis(ycontrolres - 1, vcoord);

                    // Every control point is shifted by the same current grid position before
                    // evaluation.
                    for (int i = 0; i < controlverts.Count; i++)
                    {
                        points[i].X = xcursor2 + controlverts[i].X;
                        points[i].Y = ycursor + controlverts[i].Y;
                    }

                    var pt = EvaluateBezier(points, basisu, basisv, xcontrolres, ycontrolres);

                    v.Position = new Vector4(pt.X, pt.Y, 0.0f, 1.0f);



                    xcursor2 += dx;

                    verts.Add(v);
                }

                ycursor += dy;
            }


            List<int> indices = new List<int>();

            // Each grid cell becomes two triangles that share the edge between start+j+1 and
            // end+j; with xres 3 the first cell gives 0,3,1 and 4,1,3. The total index count is 6
            // * (xres - 1) * (yres - 1).
            for (int i = 0; i < yres - 1; i++)
            {
                int start = i * xres;
                int end = (i + 1) * xres;
                for (int j = 0; j < xres - 1; j++)
                {
                    int c1 = i * (xres - 1);

                    indices.Add(start + j + 0);
                    indices.Add(end + j + 0);
                    indices.Add(1 + start + j);

                    indices.Add(1 + end + j);
                    indices.Add(1 + start + j);
                    indices.Add(end + j);
                }
            }

            // No bounding box is computed for the bent vertices.
            geometry.HasBoundingBox = false;
            geometry.IndexBuffer = DX11IndexBuffer.CreateImmutable(device, indices.ToArray());
            geometry.InputLayout = Pos4Norm3Tex2Vertex.Layout;
            geometry.PrimitiveType = "BezierPatch";
            geometry.Tag = null;
            geometry.Topology = PrimitiveTopology.TriangleList;
            geometry.VertexBuffer = DX11VertexBuffer.CreateImmutable<Pos4Norm3Tex2Vertex>(device, verts.ToArray());

            return geometry;
        }



        /// <summary>
        /// Tensor-product evaluation: for each control row j, sums that row's points weighted by
        /// BasisU, scales the partial sum by BasisV[j] and adds it to the result. The running index
        /// l walks verts in row-major order, so verts needs cx * cy entries, BasisU needs cx and
        /// BasisV needs cy.
        /// </summary>
        private Vector3 EvaluateBezier(Vector3[] verts, float[] BasisU, float[] BasisV, int cx, int cy)
        {

            Vector3 outvert = Vector3.Zero;



            int l = 0;

            for (int j = 0; j < cy; j++)
            {
                
                Vector3 partialvert = Vector3.Zero;

                for (int i = 0; i < cx; i++)
                {
                    partialvert += verts[l] * BasisU[i];
                    l++;
                }

                partialvert *= BasisV[j];
                outvert += partialvert;
            }



            return outvert;
        }
    }
}
