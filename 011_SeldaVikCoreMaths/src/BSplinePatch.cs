/*
 * Evaluates a B-spline surface. The constructor validates degrees and counts, copies the control
 * points into its own grid, and builds or checks a knot vector for each direction. GetPosition
 * calls Basis once per direction to get a knot span and its degree + 1 weights. It then sums the
 * weighted block of grid points under those spans. After Dispose drops the grid, GetPosition must
 * not be called.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Tensor-product B-spline surface over a grid of control points, u running fastest
    /// (point (i, j) is controlPoints[j * countU + i]). GetPosition takes u and v in 0..1.
    /// With loop the grid wraps in both directions (the first degree rows and columns repeat).
    /// Uniform knots are clamped to the end points when open, periodic otherwise.
    /// </summary>
    public class BSplinePatch : IDisposable
    {
        private Vector3[] points;
        private readonly int countU;
        private readonly int countV;
        private readonly int degreeU;
        private readonly int degreeV;
        private readonly float[] knotsU;
        private readonly float[] knotsV;

        public BSplinePatch(int countU, int countV, Vector3[] controlPoints, int degreeU, int degreeV, bool loop, bool open)
            : this(countU, countV, controlPoints, null, null, degreeU, degreeV, loop, open)
        {
        }

        /// <summary>
        /// Knots are whole knot vectors, count + degree + 1 values each (count after wrapping).
        /// </summary>
        public BSplinePatch(int countU, int countV, Vector3[] controlPoints, float[] knotsU, float[] knotsV, int degreeU, int degreeV, bool loop)
            : this(countU, countV, controlPoints, knotsU, knotsV, degreeU, degreeV, loop, false)
        {
        }

        private BSplinePatch(int countU, int countV, Vector3[] controlPoints, float[] knotsU, float[] knotsV, int degreeU, int degreeV, bool loop, bool open)
        {
            if (degreeU <= 0 || degreeU >= countU)
                throw new ArgumentOutOfRangeException("degreeU", "Must be greater than 0 and less than the point count");
            if (degreeV <= 0 || degreeV >= countV)
                throw new ArgumentOutOfRangeException("degreeV", "Must be greater than 0 and less than the point count");
            if (controlPoints.Length < countU * countV)
                throw new ArgumentException("Fewer control points than countU * countV", "controlPoints");

            this.degreeU = degreeU;
            this.degreeV = degreeV;
            // Looping appends degree wrapped points per row and column; for example, countU 4 with
            // degree 2 stores 6 columns: 0, 1, 2, 3, 0, 1.
            this.countU = loop ? countU + degreeU : countU;
            this.countV = loop ? countV + degreeV : countV;

            this.points = new Vector3[this.countU * this.countV];
            for (int j = 0; j < this.countV; j++)
                for (int i = 0; i < this.countU; i++)
                    this.points[j * this.countU + i] = controlPoints[(j % countV) * countU + (i % countU)];

            this.knotsU = knotsU ?? UniformKnots(this.countU, degreeU, open);
            this.knotsV = knotsV ?? UniformKnots(this.countV, degreeV, open);

            // Caller knots are checked against the widened counts, so with loop they must also
            // cover the repeated points.
            if (this.knotsU.Length != this.countU + degreeU + 1)
                throw new ArgumentException("Needs count + degree + 1 knots", "knotsU");
            if (this.knotsV.Length != this.countV + degreeV + 1)
                throw new ArgumentException("Needs count + degree + 1 knots", "knotsV");
        }

        public Vector3 GetPosition(float u, float v)
        {
            float[] basisU;
            float[] basisV;
            int spanU = Basis(this.knotsU, this.countU, this.degreeU, u, out basisU);
            int spanV = Basis(this.knotsV, this.countV, this.degreeV, v, out basisV);

            Vector3 result = Vector3.Zero;
            for (int b = 0; b <= this.degreeV; b++)
                for (int a = 0; a <= this.degreeU; a++)
                    result += basisU[a] * basisV[b] * this.points[(spanV - this.degreeV + b) * this.countU + spanU - this.degreeU + a];

            return result;
        }

        public void Dispose()
        {
            this.points = null;
        }

        private static float[] UniformKnots(int count, int degree, bool open)
        {
            var knots = new float[count + degree + 1];
            for (int i = 0; i < knots.Length; i++)
            {
                if (open)
                    knots[i] = MathUtil.Clamp((float)(i - degree) / (count - degree), 0, 1);
                else
                    knots[i] = (float)(i - degree) / (count - degree);
            }

            return knots;
        }

        /// <summary>
        /// Maps t (0..1) into the knot domain [k(degree), k(count)], finds its span and the
        /// degree + 1 non-zero basis values there (Cox-de Boor).
        /// </summary>
        private static int Basis(float[] knots, int count, int degree, float t, out float[] basis)
        {
            float low = knots[degree];
            float high = knots[count];
            // t is clamped to 0..1 and scaled into the domain; with the knots above, low is 0 and
            // high is 1, so t 0.25 gives x 0.25.
            float x = low + MathUtil.Clamp(t, 0, 1) * (high - low);

            int span = degree;
            // Searches linearly for knots[span] <= x < knots[span + 1]. Capping at count - 1 keeps
            // x at the domain end in the last span; for x 0.25 the span stays 2.
            while (span < count - 1 && x >= knots[span + 1])
                span++;

            basis = new float[degree + 1];
            var left = new float[degree + 1];
            var right = new float[degree + 1];
            basis[0] = 1;
            for (int j = 1; j <= degree; j++)
            {
                left[j] = x - knots[span + 1 - j];
                right[j] = knots[span + j] - x;
                float saved = 0;
                for (int r = 0; r < j; r++)
                {
                    float denominator = right[r + 1] + left[j - r];
                    // A zero denominator comes from repeated knots, and that term counts as zero
                    // instead of dividing by zero.
                    float temp = denominator == 0 ? 0 : basis[r] / denominator;
                    basis[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                basis[j] = saved;
            }

            return span;
        }
    }
}
