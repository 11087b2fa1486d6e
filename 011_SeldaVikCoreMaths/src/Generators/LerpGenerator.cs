/*
 * Fills each array element with a point on the segment between from and to, using one seeded
 * random fraction per element, so the same seed reproduces the same points; both overloads run the
 * same loop.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
	public static class LerpGenerator
	{
		public static void GenerateRandonInBetween(Vector3[] inputArray, Vector3 from, Vector3 to, int seed)
		{
			Random rnd = new Random(seed);
			float  value;
			for (int i = 0; i < inputArray.Length; i++)
			{
				value         = (float) rnd.NextDouble();
				inputArray[i] = Vector3.Lerp(from, to, value);
			}
		}

		public static void GenerateRandonInBetween(Vector2[] inputArray, Vector2 from, Vector2 to, int seed)
		{
			Random rnd = new Random(seed);
			float  value;
			for (int i = 0; i < inputArray.Length; i++)
			{
				value         = (float) rnd.NextDouble();
				inputArray[i] = Vector2.Lerp(from, to, value);
			}
		}
	}
}
