/*
 * Fills float, vector and integer arrays with reproducible uniform values: each call starts a
 * fresh Random from the seed, so the same seed and count give the same numbers. The allocating
 * overloads build an array and forward to the fill methods, which write elementCount values from
 * writeOffset on, and every float component comes from Next. Vector fills draw X, then Y, then Z
 * for each element, so element i of a Vector2 fill uses draws 2i and 2i + 1 of the seed's
 * sequence.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    /// <summary>
    /// Seeded uniform random values: a float is center + width * (r - 0.5) with r in [0, 1), so
    /// it lies in [center - width / 2, center + width / 2). The same seed gives the same values.
    /// </summary>
    public static class RandomGenerator
    {
        public static void GenerateFloat(float center, float width, int seed, float[] data, int writeOffset, int elementCount)
        {
            var random = new Random(seed);
            // Writes data[writeOffset] through data[writeOffset + elementCount - 1]; a range past
            // the array's end throws.
            for (int i = 0; i < elementCount; i++)
                data[writeOffset + i] = Next(random, center, width);
        }

        /// <summary>
        /// The arguments come in a different order from the fill above: width before center.
        /// </summary>
        public static void GenerateFloat(float[] data, int seed, float width, float center)
        {
            GenerateFloat(center, width, seed, data, 0, data.Length);
        }

        public static float[] GenerateFloat(int elementCount, int seed, float width, float center = 0)
        {
            var data = new float[elementCount];
            GenerateFloat(center, width, seed, data, 0, elementCount);
            return data;
        }

        public static void GenerateVector2(Vector2 center, Vector2 width, int seed, Vector2[] data, int writeOffset, int elementCount)
        {
            var random = new Random(seed);
            for (int i = 0; i < elementCount; i++)
                data[writeOffset + i] = new Vector2(Next(random, center.X, width.X), Next(random, center.Y, width.Y));
        }

        public static Vector2[] GenerateVector2(int elementCount, int seed, float width)
        {
            // The same width on every axis around the origin: width 2 gives components in [-1, 1).
            return GenerateVector2(elementCount, seed, new Vector2(width), Vector2.Zero);
        }

        public static Vector2[] GenerateVector2(int elementCount, int seed, Vector2 width, Vector2 center)
        {
            var data = new Vector2[elementCount];
            GenerateVector2(center, width, seed, data, 0, elementCount);
            return data;
        }

        public static void GenerateVector3(Vector3 center, Vector3 width, int seed, Vector3[] data, int writeOffset, int elementCount)
        {
            var random = new Random(seed);
            for (int i = 0; i < elementCount; i++)
                data[writeOffset + i] = new Vector3(Next(random, center.X, width.X), Next(random, center.Y, width.Y), Next(random, center.Z, width.Z));
        }

        public static Vector3[] GenerateVector3(int elementCount, int seed, float width)
        {
            return GenerateVector3(elementCount, seed, new Vector3(width), Vector3.Zero);
        }

        public static Vector3[] GenerateVector3(int elementCount, int seed, Vector3 width, Vector3 center)
        {
            var data = new Vector3[elementCount];
            GenerateVector3(center, width, seed, data, 0, elementCount);
            return data;
        }

        /// <summary>
        /// Fills data with integers in [minimum, maximum).
        /// </summary>
        public static void GenerateInt(int[] data, int seed, int minimum, int maximum)
        {
            var random = new Random(seed);
            // Random.Next treats maximum as exclusive: minimum 0 and maximum 6 give 0 to 5, equal
            // bounds give minimum, and a minimum above maximum throws.
            for (int i = 0; i < data.Length; i++)
                data[i] = random.Next(minimum, maximum);
        }

        /// <summary>
        /// Unsigned integers in [minimum, maximum); minimum must not be negative.
        /// </summary>
        public static uint[] GenerateUInt(int elementCount, int seed, int minimum, int maximum)
        {
            var random = new Random(seed);
            var data = new uint[elementCount];
            for (int i = 0; i < elementCount; i++)
                data[i] = (uint)random.Next(minimum, maximum);
            return data;
        }

        private static float Next(Random random, float center, float width)
        {
            // The draw r in [0, 1), shifted by 0.5, centers the spread: center 10, width 4 and r
            // 0.25 give 10 + 4 * -0.25 = 9.
            return center + width * ((float)random.NextDouble() - 0.5f);
        }
    }
}
