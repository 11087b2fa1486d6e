/*
 * Evaluates seeded simplex noise. Each lattice corner picks one of twelve gradients through a
 * shuffled permutation table, and each corner of the simplex that contains the input adds a dot
 * product weighted by a falloff. The public methods sum this value over octaves. The table is
 * built once from a fixed seed, so the same input gives the same value on every run.
 */
using System;

namespace SeldaVik.Common.Maths.Noise
{
    /// <summary>
    /// Simplex noise in 2D and 3D (Perlin's simplex grid, evaluated as in Gustavson's
    /// "Simplex noise demystified"), summed over octaves: each octave doubles the frequency and
    /// multiplies the amplitude by persistence. The sum is divided by the total amplitude, so the
    /// result stays in about -1..1.
    /// </summary>
    public static class SimplexNoise
    {
        /// <summary>
        /// 512 entries, the 256-entry shuffle repeated twice, so sums such as ii + 1 +
        /// Permutation[jj + 1] (at most 511) index the table without wrapping.
        /// </summary>
        private static readonly int[] Permutation = BuildPermutation();

        /// <summary>
        /// The twelve vectors to the edge midpoints of a cube; the 2D corner uses only their X and
        /// Y.
        /// </summary>
        private static readonly int[,] Gradients3 =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        public static double Noise2D(double x, double y, int octaves, double frequency, double persistence)
        {
            // With 3 octaves and persistence 0.5 the amplitudes are 1, 0.5 and 0.25 at frequencies
            // f, 2f and 4f, so the total is 1.75 and the sum is divided by 1.75. Zero or negative
            // octaves leave the total at 0 and return 0.
            double sum = 0, amplitude = 1, total = 0;
            for (int i = 0; i < octaves; i++)
            {
                sum += amplitude * Noise(x * frequency, y * frequency);
                total += amplitude;
                amplitude *= persistence;
                frequency *= 2;
            }
            return total == 0 ? 0 : sum / total;
        }

        public static double Noise3D(double x, double y, double z, int octaves, double frequency, double persistence)
        {
            double sum = 0, amplitude = 1, total = 0;
            for (int i = 0; i < octaves; i++)
            {
                sum += amplitude * Noise(x * frequency, y * frequency, z * frequency);
                total += amplitude;
                amplitude *= persistence;
                frequency *= 2;
            }
            return total == 0 ? 0 : sum / total;
        }

        private static int[] BuildPermutation()
        {
            var p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            var random = new Random(0);
            // A Fisher-Yates shuffle with seed 0, which gives one fixed order of 0..255.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i]; p[i] = p[j]; p[j] = t;
            }
            var doubled = new int[512];
            for (int i = 0; i < 512; i++)
                doubled[i] = p[i & 255];
            return doubled;
        }

        private static double Corner(int gradient, double x, double y)
        {
            // A contribution falls off as (0.5 - r^2)^4 and is zero beyond r^2 = 0.5, so only
            // nearby corners count.
            double t = 0.5 - x * x - y * y;
            if (t < 0) return 0;
            t *= t;
            return t * t * (Gradients3[gradient, 0] * x + Gradients3[gradient, 1] * y);
        }

        private static double Corner(int gradient, double x, double y, double z)
        {
            // In 3D the falloff reaches zero at a squared distance of 0.6.
            double t = 0.6 - x * x - y * y - z * z;
            if (t < 0) return 0;
            t *= t;
            return t * t * (Gradients3[gradient, 0] * x + Gradients3[gradient, 1] * y + Gradients3[gradient, 2] * z);
        }

        private static double Noise(double xin, double yin)
        {
            // The 2D skew and unskew factors, about 0.366 and 0.211.
            double f2 = 0.5 * (Math.Sqrt(3.0) - 1.0);
            double g2 = (3.0 - Math.Sqrt(3.0)) / 6.0;

            double s = (xin + yin) * f2;
            // i and j are the skewed cell; x0 and y0 are the input's offset from that cell's
            // origin, back in unskewed space.
            int i = (int)Math.Floor(xin + s);
            int j = (int)Math.Floor(yin + s);
            double t = (i + j) * g2;
            double x0 = xin - (i - t);
            double y0 = yin - (j - t);

            // When x0 > y0 the point lies in the lower triangle, which is reached by stepping
            // along x first; otherwise, ties included, the step is along y first.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = x0 > y0 ? 0 : 1;

            double x1 = x0 - i1 + g2, y1 = y0 - j1 + g2;
            double x2 = x0 - 1.0 + 2.0 * g2, y2 = y0 - 1.0 + 2.0 * g2;

            // Lattice coordinates wrap to 0..255 before the table lookup, and % 12 picks one of
            // the gradients.
            int ii = i & 255, jj = j & 255;
            int gi0 = Permutation[ii + Permutation[jj]] % 12;
            int gi1 = Permutation[ii + i1 + Permutation[jj + j1]] % 12;
            int gi2 = Permutation[ii + 1 + Permutation[jj + 1]] % 12;

            // The factor 70 scales the summed corners to roughly -1..1.
            return 70.0 * (Corner(gi0, x0, y0) + Corner(gi1, x1, y1) + Corner(gi2, x2, y2));
        }

        private static double Noise(double xin, double yin, double zin)
        {
            // The 3D skew factor is 1/3 and the unskew factor is 1/6.
            const double f3 = 1.0 / 3.0;
            const double g3 = 1.0 / 6.0;

            double s = (xin + yin + zin) * f3;
            int i = (int)Math.Floor(xin + s);
            int j = (int)Math.Floor(yin + s);
            int k = (int)Math.Floor(zin + s);
            double t = (i + j + k) * g3;
            double x0 = xin - (i - t), y0 = yin - (j - t), z0 = zin - (k - t);

            int i1, j1, k1, i2, j2, k2;
            // The order of x0, y0 and z0 picks one of six tetrahedra: (i1, j1, k1) steps along the
            // largest offset, and (i2, j2, k2) along the two largest.
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            double x1 = x0 - i1 + g3, y1 = y0 - j1 + g3, z1 = z0 - k1 + g3;
            double x2 = x0 - i2 + 2.0 * g3, y2 = y0 - j2 + 2.0 * g3, z2 = z0 - k2 + 2.0 * g3;
            double x3 = x0 - 1.0 + 3.0 * g3, y3 = y0 - 1.0 + 3.0 * g3, z3 = z0 - 1.0 + 3.0 * g3;

            int ii = i & 255, jj = j & 255, kk = k & 255;
            int gi0 = Permutation[ii + Permutation[jj + Permutation[kk]]] % 12;
            int gi1 = Permutation[ii + i1 + Permutation[jj + j1 + Permutation[kk + k1]]] % 12;
            int gi2 = Permutation[ii + i2 + Permutation[jj + j2 + Permutation[kk + k2]]] % 12;
            int gi3 = Permutation[ii + 1 + Permutation[jj + 1 + Permutation[kk + 1]]] % 12;

            // The factor 32 scales the four corners to roughly -1..1.
            return 32.0 * (Corner(gi0, x0, y0, z0) + Corner(gi1, x1, y1, z1) + Corner(gi2, x2, y2, z2) + Corner(gi3, x3, y3, z3));
        }
    }
}
