/*
 * Fills Vector3 slots with seeded random weight triples that are non-negative and sum to 1; the
 * shorter overloads forward to the offset-and-count version.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
	public static class BarycentricGenerator
	{
		public static void Generate(Vector3[] data, int seed, int writeOffset, int elementCount)
		{
			Random rnd = new Random(seed);
			float  a, b, c;
			for (int i = 0; i < elementCount; i++)
			{
				a = (float) rnd.NextDouble();
				b = (float) rnd.NextDouble();
				float sum = a + b;
				// Pairs past the diagonal are reflected, e.g. a=0.7, b=0.6 becomes 0.3, 0.4,
				// giving c=0.3.
				a         = a + b > 1.0 ? 1 - a : a;
				b         = sum > 1 ? 1 - b : b;
				c         = 1f - (a + b);
				data[i + writeOffset] = new Vector3(a, b, c);
			}
		}

		public static void Generate(Vector3[] data, int seed) => Generate(data, seed,0, data.Length);




		public static Vector3[] Generate(int seed, int count)
		{
			var result = new Vector3[count];
			Generate(result, seed, 0, result.Length);
			return result;
		}
	}
}
