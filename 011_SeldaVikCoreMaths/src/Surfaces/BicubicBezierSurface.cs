/*
 * Holds a cubic Bezier patch as a row-major 4×4 grid of 2D control points plus four corner texture
 * coordinates, ordered top-left, top-right, bottom-left, bottom-right. FromKnots builds the grid
 * from four corner knots whose handles are offsets from their positions, filling edge points from
 * handles and inner points from the corners. SplitAtX cuts a patch in two by splitting every row
 * curve at one parameter and interpolating texture coordinates to match. Static helpers evaluate
 * cubic Bernstein curves and a Coons blend of the four boundary curves.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Surfaces
{
    public class BicubicBezierSurface
    {
        int subdivisionLevelX = 16;
        int subdivisionLevelY = 16;
        /// <summary>
        /// Index is row * 4 + column: row 0 is the top edge from top-left (0) to top-right (3), row
        /// 3 the bottom edge (12 to 15).
        /// </summary>
        private Vector2[] controlPoints =  new Vector2[16];
        private Vector2[] textureCoordinates = new Vector2[4];

        public int SubdivisionLevelX
        {
            get { return subdivisionLevelX; }
        }

        public int SubdivisionLevelY
        {
            get { return subdivisionLevelY; }
        }



        /// <summary>
        /// Returns the live array, so writes through it change this surface directly.
        /// </summary>
        public Vector2[] ControlPoints
        {
            get { return controlPoints; }
        }

        public Vector2[] TextureCoordinates
        {
            get { return textureCoordinates; }
        }

        /// <summary>
        /// Cubic Bernstein blend with weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3, which sum to
        /// 1; at t = 0.5 they are 1/8, 3/8, 3/8, 1/8, so values 0, 0, 3, 3 give 1.5. t = 0 returns
        /// p1 and t = 1 returns p4.
        /// </summary>
        static float bezierInterp(float p1, float p2, float p3, float p4, float t)
        {
            return (1.0f - t) * (1.0f - t) * (1.0f - t) * p1 +
                3.0f * (1.0f - t) * (1.0f - t) * t * p2 +
                3.0f * (1.0f - t) * t * t * p3 +
                p4 * t * t * t;
        }

        static Vector2 bezierInterp(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float t)
        {
            Vector2 pos;
            pos.X = bezierInterp(p1.X, p2.X, p3.X, p4.X, t);
            pos.Y = bezierInterp(p1.Y, p2.Y, p3.Y, p4.Y, t);
            return pos;
        }

        /// <summary>
        /// A cubic in t.Y through a, b, l, j gives one end, another through d, f, h, g the other
        /// end, straight lines from c to k and e to i give the two middle controls, and a final
        /// cubic in t.X across those four yields the point.
        /// </summary>
        static Vector2 bezierInterp2d(
        Vector2 a, Vector2 b, Vector2 c, Vector2 d,
        Vector2 e, Vector2 f, Vector2 g, Vector2 h,
        Vector2 i, Vector2 j, Vector2 k, Vector2 l, Vector2 t)
        {
            float x1 = bezierInterp(a.X, b.X, l.X, j.X, t.Y);
            float x2 = bezierInterp(d.X, f.X, h.X, g.X, t.Y);
            float y1 = bezierInterp(a.Y, b.Y, l.Y, j.Y, t.Y);
            float y2 = bezierInterp(d.Y, f.Y, h.Y, g.Y, t.Y);
            float x3 = (k.X - c.X) * t.Y + c.X;
            float x4 = (i.X - e.X) * t.Y + e.X;
            float y3 = (k.Y - c.Y) * t.Y + c.Y;
            float y4 = (i.Y - e.Y) * t.Y + e.Y;
            float x5 = bezierInterp(x1, x3, x4, x2, t.X);
            float y5 = bezierInterp(y1, y3, y4, y2, t.X);
            return new Vector2(x5, y5);
        }

        /// <summary>
        /// Linear blending weights: as u goes from 0 to 1, f1 falls from 1 to 0 and f2 rises from 0
        /// to 1.
        /// </summary>
        static float f1(float u) { return 1.0f - u; }

        static float f2(float u) { return u; }

        /// <summary>
        /// Evaluates a bilinearly blended Coons patch from the grid's four boundary curves, with s
        /// running left to right and t from the bottom edge (t = 0) to the top edge (t = 1).
        /// </summary>
        static Vector2 coonPatch(BicubicBezierSurface p_desc, float s, float t)
        {
            // P(0,t)
            Vector2 p0t = bezierInterp(p_desc.ControlPoints[0xC], p_desc.ControlPoints[0xD], p_desc.ControlPoints[0xE], p_desc.ControlPoints[0xF], s);
            Vector2 p1t = bezierInterp(p_desc.ControlPoints[0x0], p_desc.ControlPoints[0x1], p_desc.ControlPoints[0x2], p_desc.ControlPoints[0x3], s);

            // Ruled surface between the bottom and top row curves, both evaluated at s.
            Vector2 L1 = p0t * f1(t) + p1t * f2(t);

            // P(0,t)
            Vector2 py0 = bezierInterp(p_desc.ControlPoints[0x0],
                p_desc.ControlPoints[0x4], p_desc.ControlPoints[0x8], p_desc.ControlPoints[0xC], 1.0f - t);
            // The side columns run from the top (index 0 or 3) down, so they are evaluated at 1 -
            // t to match t rising from the bottom.
            Vector2 py3 = bezierInterp(p_desc.ControlPoints[0x3],
                p_desc.ControlPoints[0x7], p_desc.ControlPoints[0xB], p_desc.ControlPoints[0xF], 1.0f - t);

            Vector2 L2 = py0 * f1(s) + py3 * f2(s);

            // bilinear interpolation, first pass
            Vector2 B = p_desc.ControlPoints[0xC] * (f1(s) * f1(t))
                + p_desc.ControlPoints[0x0] * (f1(s) * f2(t))
                + p_desc.ControlPoints[0xF] * (f1(t) * f2(s))
                + p_desc.ControlPoints[0x3] * (f2(t) * f2(s));

            // Adding both ruled surfaces counts the corners twice, so the bilinear corner blend is
            // subtracted; at s = 0, t = 0, L1, L2 and B all equal point 12, leaving point 12.
            return L1 + L2 - B;
        }


        /// <summary>
        /// With corner C and handle points H1, H2, it intersects the line from H1 toward H1 + (H2 -
        /// C) with the line from H2 toward H2 + (H1 - C); both pass through H1 + H2 - C, the fourth
        /// corner of the parallelogram on C, H1 and H2.
        /// </summary>
        private static Vector2 GetHandleIntersection(
            BicubicBezierSurface desc,
            int controlIndex,
            int handleX,
            int handleY)
        {



            Vector2 p0HandlePos = desc.ControlPoints[handleX];
            Vector2 p0HandleMirrorPos = desc.ControlPoints[handleX] + (desc.ControlPoints[handleY] - desc.ControlPoints[controlIndex]);
            Vector2 p1HandlePos = desc.ControlPoints[handleY];
            Vector2 p1HandleMirrorPos = desc.ControlPoints[handleY] + (desc.ControlPoints[handleX] - desc.ControlPoints[controlIndex]);
            Vector2 isect;
            if (MathUtils.IntersectLine(p0HandlePos, p0HandleMirrorPos, p1HandlePos, p1HandleMirrorPos, out isect))
            {
                return isect;
            }
            else
            {
                return (desc.ControlPoints[8] + desc.ControlPoints[13]) * 0.5f;
            }
        }


        /// <summary>
        /// Splits each row curve at the same parameter t, so the cut runs across all four rows and
        /// each half keeps four rows of four points.
        /// </summary>
        public void SplitAtX(float t, out BicubicBezierSurface s1, out BicubicBezierSurface s2)
        {
            // Split the curve on each of the to-be cut borders
            var curves = new CubicBezierSegment2[4];
            for (int i = 0; i < 4; i++)
            {
                var row = new CubicBezierSegment2()
                {
                    From = this.controlPoints[i * 4],
                    Control1 = this.controlPoints[i * 4 + 1],
                    Control2 = this.controlPoints[i * 4 + 2],
                    To = this.controlPoints[i * 4 + 3],
                };
                curves[i] = row;
            }
            var curvesSplit1 = new CubicBezierSegment2[4];
            var curvesSplit2 = new CubicBezierSegment2[4];

            for (int i = 0; i < 4; ++i)
            {
                CubicBezierSegment2 c1, c2;
                curves[i].Split(t, out c1, out c2);
                curvesSplit1[i] = c1;
                curvesSplit2[i] = c2;
            }

            s1 = new BicubicBezierSurface();
            s2 = new BicubicBezierSurface();

            s1.subdivisionLevelX = this.subdivisionLevelX;
            s1.subdivisionLevelY = this.subdivisionLevelY;
            s2.subdivisionLevelX = this.subdivisionLevelX;
            s2.subdivisionLevelY = this.subdivisionLevelY;

            // The first half keeps the left corners and ends at the t-interpolated points on the
            // top and bottom edges, where the second half begins; e.g. with u from 0 to 1 across
            // and t = 0.25, the halves span u 0 to 0.25 and 0.25 to 1.
            s1.textureCoordinates[0] = textureCoordinates[0];
            s1.textureCoordinates[1] = Vector2.Lerp(textureCoordinates[0], textureCoordinates[1], t);
            s1.textureCoordinates[2] = textureCoordinates[2];
            s1.textureCoordinates[3] = Vector2.Lerp(textureCoordinates[2], textureCoordinates[3], t);

            s2.textureCoordinates[0] = Vector2.Lerp(textureCoordinates[0], textureCoordinates[1], t);
            s2.textureCoordinates[1] = textureCoordinates[1];
            s2.textureCoordinates[2] = Vector2.Lerp(textureCoordinates[2], textureCoordinates[3], t);
            s2.textureCoordinates[3] = textureCoordinates[3];


            // The k-th point of each split row goes to column k of the same row in the matching
            // half.
            for (var i = 0; i < 4; i++)
            {
                s1.controlPoints[i * 4] = curvesSplit1[i][0];
                s1.controlPoints[i * 4 + 1] = curvesSplit1[i][1];
                s1.controlPoints[i * 4 + 2] = curvesSplit1[i][2];
                s1.controlPoints[i * 4 + 3] = curvesSplit1[i][3];
                s2.controlPoints[i * 4] = curvesSplit2[i][0];
                s2.controlPoints[i * 4 + 1] = curvesSplit2[i][1];
                s2.controlPoints[i * 4 + 2] = curvesSplit2[i][2];
                s2.controlPoints[i * 4 + 3] = curvesSplit2[i][3];

            }
        }



        /// <summary>
        /// Edge points come from each knot's facing handle added to its Position, e.g. point 1 is
        /// topLeft.Position + topLeft.RightHandle and point 2 is topRight.Position +
        /// topRight.LeftHandle.
        /// </summary>
        public static BicubicBezierSurface FromKnots(
        BicubicBezierSurfaceKnot topLeft,
        BicubicBezierSurfaceKnot topRight,
        BicubicBezierSurfaceKnot bottomLeft,
        BicubicBezierSurfaceKnot bottomRight)
        {
            var surface = new BicubicBezierSurface();
            surface.ControlPoints[0] = topLeft.Position;
            surface.ControlPoints[1] = topLeft.Position + topLeft.RightHandle;
            surface.ControlPoints[2] = topRight.Position + topRight.LeftHandle;
            surface.ControlPoints[3] = topRight.Position;
            surface.ControlPoints[4] = topLeft.Position + topLeft.BottomHandle;
            surface.ControlPoints[7] = topRight.Position + topRight.BottomHandle;
            surface.ControlPoints[8] = bottomLeft.Position + bottomLeft.TopHandle;
            surface.ControlPoints[11] = bottomRight.Position + bottomRight.TopHandle;
            surface.ControlPoints[12] = bottomLeft.Position;
            surface.ControlPoints[13] = bottomLeft.Position + bottomLeft.RightHandle;
            surface.ControlPoints[14] = bottomRight.Position + bottomRight.LeftHandle;
            surface.ControlPoints[15] = bottomRight.Position;
            if (topLeft.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                surface.ControlPoints[5].X =
                    surface.ControlPoints[4].X + ((surface.ControlPoints[7].X - surface.ControlPoints[4].X) / 3);
                surface.ControlPoints[5].Y =
                    surface.ControlPoints[1].Y + ((surface.ControlPoints[13].Y - surface.ControlPoints[1].Y) / 3);
            }
            else
            {
                surface.ControlPoints[5] = GetHandleIntersection(surface, 0, 1, 4);
            }
            if (topRight.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                surface.ControlPoints[6].X =
                    surface.ControlPoints[4].X + (2 * (surface.ControlPoints[7].X - surface.ControlPoints[4].X) / 3);
                surface.ControlPoints[6].Y =
                    surface.ControlPoints[2].Y + ((surface.ControlPoints[14].Y - surface.ControlPoints[2].Y) / 3);
            }
            else
            {
                surface.ControlPoints[6] = GetHandleIntersection(surface, 3, 2, 7);
            }

            if (bottomLeft.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                surface.ControlPoints[9].X =
                    surface.ControlPoints[8].X + ((surface.ControlPoints[11].X - surface.ControlPoints[8].X) / 3);
                surface.ControlPoints[9].Y =
                    surface.ControlPoints[13].Y + ((surface.ControlPoints[1].Y - surface.ControlPoints[13].Y) / 3);
            }
            else
            {
                surface.ControlPoints[9] = GetHandleIntersection(surface, 12, 13, 8);
            }
            if (bottomRight.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                surface.ControlPoints[10].X =
                    surface.ControlPoints[8].X +
                    (2 * (surface.ControlPoints[11].X - surface.ControlPoints[8].X) / 3);
                surface.ControlPoints[10].Y =
                    surface.ControlPoints[14].Y + ((surface.ControlPoints[2].Y - surface.ControlPoints[14].Y) / 3);
            }
            else
            {
                surface.ControlPoints[10] = GetHandleIntersection(surface, 15, 14, 11);
            }


            surface.TextureCoordinates[0] = topLeft.TextureCoordinate;
            surface.TextureCoordinates[1] = topRight.TextureCoordinate;
            surface.TextureCoordinates[2] = bottomLeft.TextureCoordinate;
            surface.TextureCoordinates[3] = bottomRight.TextureCoordinate;

            // Each inner control point ends as the fourth corner of the parallelogram on its grid
            // corner and that corner's two edge neighbours, e.g. P0 = (0, 0), P1 = (1, 0), P4 =
            // (0, 1) give P5 = (1, 1).
            var surf = surface.ControlPoints;
            surf[5] = surf[1] + surf[4] - surf[0];
            surf[6] = surf[2] + surf[7] - surf[3];
            surf[9] = surf[8] + surf[13] - surf[12];
            surf[10] = surf[11] + surf[14] - surf[15];
            return surface;
        }
    }

    /// <summary>
    /// Corner knot of a patch: a position, a texture coordinate and four handle offsets relative to
    /// Position, plus the interpolation mode that FromKnots reads.
    /// </summary>
    public struct BicubicBezierSurfaceKnot
    {
        public Vector2 Position;
        public Vector2 TextureCoordinate;
        public Vector2 LeftHandle;
        public Vector2 RightHandle;
        public Vector2 TopHandle;
        public Vector2 BottomHandle;

        public ControlPointInterpolationMode InterpolationMode;

        /// <summary>
        /// Builds a new array on every read, in the order left, right, top, bottom.
        /// </summary>
        public Vector2[] AbsoluteHandlePositions
        {
            get
            {
                return new[]
                {
                    Position+LeftHandle,
                    Position+RightHandle,
                    Position+TopHandle,
                    Position+BottomHandle,

                };
            }
        }

        /// <summary>
        /// Stores the vector unchanged as the handle offset, which other members add to Position;
        /// since this is a struct, calling it on a copy such as a list element leaves the stored
        /// knot as it was.
        /// </summary>
        public void SetHandlePosition(HandleDirection direction, Vector2 position)
        {

            if (direction == HandleDirection.Bottom)
                BottomHandle = position;
            if (direction == HandleDirection.Left)
                LeftHandle = position;
            if (direction == HandleDirection.Right)
                RightHandle = position;
            if (direction == HandleDirection.Top)
                TopHandle = position;
        }
    }


}
