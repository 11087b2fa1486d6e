using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
	/// <summary>
	/// Best-candidate sampling: each new point is the most isolated of k random candidates, where
	/// isolation is its distance to the nearest point already placed.
	/// </summary>
	public static class BlueNoiseGenerator
	{
		/// <summary>
		/// Based on "https://cs418.cs.illinois.edu/website/text/dart-throwing.html#sample"
		/// </summary>
		/// <param name="data">Array to write values</param>
		/// <param name="elementCount">Amount of values</param>
		/// <param name="sampleMultiplier">How many times more likely to iterate over a larger subset</param>
		/// <param name="seed">Seed value</param>
		public static void Generate(Vector2[] data, int elementCount, int sampleMultiplier, int seed)
		{
			Random rnd = new Random(seed);

			// data[0] is always written, so elementCount 0 still needs an array of at least one
			// element.
			data[0] = RandomUtil.NextVector2(rnd, Vector2.Zero, Vector2.One);

			for (int i = 1; i < elementCount; i++)
			{
				// The candidate count grows with the number of points already placed; with
				// sampleMultiplier 2 the tenth point (i = 9) tests 19 candidates.
				int k = i * sampleMultiplier + 1;
				//Find most isolated sample
				Vector2 candidate           = Vector2.Zero;
				float   acceptableDistance  = 0;

				//Instead of a sample, many candidates are generated, most isolated one with comparison is chosen (this technically pushes total result to better value, therefore k is incorporated later to make it more likely)
				for (int j = 0; j < k; j++)
				{
					//Sample of our function, which is repeated several times
					Vector2 sample = RandomUtil.NextVector2(rnd, Vector2.Zero, Vector2.One);
					float   candidateRange      = float.MaxValue;

					//We compare how close sample is to already existing ones, since it is a Grid, we use toroidal distance to ensure its continuity
					for (int l = 0; l < i; l++)
					{
						// The distance is kept squared; that is enough because it is only
						// compared, never used as a length.
						float  distance  = MathUtils.ToroidalDistanceSquared(data[l], sample);
						//Flip those function, and we will get a blue noise
						if (distance < candidateRange)
						{
							candidateRange = distance;
						}
					}
					//Out of those candidates pick the most isolated according to our function
					if (candidateRange > acceptableDistance)
					{
						candidate = sample;
						acceptableDistance = candidateRange;
					}
				}

				data[i] = candidate;
			}
		}

		/// <summary>
		/// Based on "https://cs418.cs.illinois.edu/website/text/dart-throwing.html#sample"
		/// </summary>
		/// <param name="data">Array to write values</param>
		/// <param name="elementCount">Amount of values</param>
		/// <param name="sampleMultiplier">How many times more likely to iterate over a larger subset</param>
		/// <param name="seed">Seed value</param>
		public static void Generate(Vector3[] data, int elementCount, int sampleMultiplier, int seed)
		{
			Random rnd = new Random(seed);

			data[0] = RandomUtil.NextVector3(rnd, Vector3.Zero, Vector3.One);

			// Cost grows roughly with elementCount cubed times sampleMultiplier, because every
			// candidate is checked against all points placed so far.
			for (int i = 1; i < elementCount; i++)
			{
				int k = i * sampleMultiplier + 1;
				//Find most isolated sample
				Vector3 candidate           = Vector3.Zero;
				float   acceptableDistance  = 0;

				//Instead of a sample, many candidates are generated, most isolated one with comparison is chosen (this technically pushes total result to better value, therefore k is incorporated later to make it more likely)
				for (int j = 0; j < k; j++)
				{
					//Sample of our function, which is repeated several times
					Vector3 sample = RandomUtil.NextVector3(rnd, Vector3.Zero, Vector3.One);
					float   candidateRange      = float.MaxValue;

					//We compare how close sample is to already existing ones, since it is a Grid, we use toroidal distance to ensure its continuity
					for (int l = 0; l < i; l++)
					{
						float  distance  = MathUtils.ToroidalDistanceSquared(data[l], sample);
						//Flip those function, and we will get a blue noise
						if (distance < candidateRange) candidateRange = distance;
					}
					//Out of those candidates pick the most isolated according to our function
					if (candidateRange > acceptableDistance)
					{
						candidate = sample;
						acceptableDistance = candidateRange;
					}
				}

				data[i] = candidate;
			}
		}
	}
}
