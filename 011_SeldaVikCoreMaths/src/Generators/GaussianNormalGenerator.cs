/*
 * Writes normally distributed floats, scaled by standardDeviation and shifted by offset, with the
 * polar method: each point accepted inside the unit disc yields two values, the second kept as a
 * spare.
 */
using System;

namespace SeldaVik.Core.Maths.Generators
{	
	public static class GaussianNormalGenerator
	{
		/// <summary>
		/// Polar method: http://en.wikipedia.org/wiki/Marsaglia_polar_method
		/// </summary>
		public static void GenerateFloat(float offset, float standardDeviation, int seed, float[] data, int writeOffset, int elementCount)
		{
			Random rnd = new Random(seed);
			bool notSpare = false;
			float spare = 0;

			for (int i = 0; i < elementCount; i++)
			{
				// Every other slot uses the cached spare, so one rejection loop serves two
				// outputs.
				if (notSpare)
				{
					notSpare = false;
					data[i + writeOffset] = spare * standardDeviation + offset;
					continue;
				}
				float u1, u2, v1;
				var   s = 0.0f;
				do
				{
					u1 = (float) rnd.NextDouble() * 2 - 1;
					u2 = (float) rnd.NextDouble() * 2 - 1;

					s  = u1 * u1 + u2 * u2;
				} while (s >= 1);
				//normalization
				s = (float) Math.Sqrt(-2 * Math.Log(s) / s);

				v1    = u1 * s;
				spare = u2 * s;
				notSpare = true;

				data[i + writeOffset] = v1 * standardDeviation + offset;
			}
		}
	}
}
