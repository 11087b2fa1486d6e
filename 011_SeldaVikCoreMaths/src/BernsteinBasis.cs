/*
 * Evaluates the degree-n Bernstein basis polynomials at a parameter t, using a row of Pascal's
 * triangle for the binomial coefficients.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Maths
{
    // The Bernstein basis functions are the elements of the Bernstein form (Bezier curve)
    public static class BernsteinBasis
    {
        public static float[] ComputeBasis(int degree, float t)
        {
            var result = new float[degree + 1];
            var b = GetBinomial(degree);
            float u = 1 - t;
            for (int i = 0; i < degree + 1; i++)
            {
                // Term i is C(n,i) (1-t)^(n-i) t^i. For degree 2 at t = 0.5 this gives [0.25, 0.5,
                // 0.25], and degree 0 returns [1].
                double res = b[i] * Math.Pow(u, degree - i) * Math.Pow(t, i);
                result[i] = (float)res;
            }
            return result;
        }

        private static int[] GetBinomial(int degree)
        {
            // Builds row n of Pascal's triangle one row at a time, with both ends set to 1; degree
            // 3 yields [1, 3, 3, 1]. An int holds these coefficients up to degree 33.
            int[] arr = new[] { 1 };
            for (int i = 1; i < degree + 1; i++)
            {
                int[] arr2 = new int[arr.Length + 1];
                for (int j = 0; j < arr.Length + 1; j++)
                {
                    if (j == 0) arr2[j] = 1;
                    else if (j == arr.Length) arr2[j] = 1;
                    else arr2[j] = arr[j - 1] + arr[j];
                }
                arr = (int[])arr2.Clone();
            }
            return arr;
        }
    }
}
