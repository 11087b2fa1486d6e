/*
 * Computes extremes, sum, product, mean and mean square over a float array or over the slice
 * [startIndex, startIndex + count), each single-argument overload passing 0 and array.Length to
 * its slice version. Every aggregate is one forward loop with an accumulator seeded at its
 * identity, so an empty slice returns that seed, or NaN for the two means.
 */
using System;

namespace SeldaVik.Core.Maths.Statistics
{
    public static class FloatArrayAggregates
    {
        public static Range<float> Bounds(float[] array, int startIndex, int count)
        {
            // The extremes start inverted, maximum at float.MinValue (the most negative finite
            // float) and minimum at float.MaxValue, so the first element replaces both; an empty
            // slice leaves MinimumValue above MaximumValue.
            var currentExtents = new Range<float>();
            currentExtents.MaximumValue = float.MinValue;
            currentExtents.MinimumValue = float.MaxValue;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                currentExtents.MaximumValue = currentExtents.MaximumValue > array[i] ? currentExtents.MaximumValue : array[i];
                currentExtents.MinimumValue = currentExtents.MinimumValue < array[i] ? currentExtents.MinimumValue : array[i];

            }
            return currentExtents;
        }

        public static Range<float> Bounds(float[] array)
        {
            return Bounds(array, 0, array.Length);
        }

        public static float Max(float[] array, int startIndex, int count)
        {
            // Same seed rule as Bounds: an empty slice returns float.MinValue.
            var max = float.MinValue;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                max = max > array[i] ? max : array[i];
            }
            return max;
        }

        public static float Max(this float[] array)
        {
            return Max(array, 0, array.Length);
        }

        public static float Min(float[] array, int startIndex, int count)
        {

            float min = float.MaxValue;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                min = min < array[i] ? min : array[i];
            }
            return min;
        }

        public static float Min(this float[] array)
        {
            return Min(array, 0, array.Length);
        }

        public static float Mean(float[] array, int startIndex, int count)
        {
            float accum = 0.0f;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                accum += array[i];
            }
            // The sum is divided by count as a float, e.g. {1, 2, 6} gives 9 / 3 = 3; count 0
            // gives 0 / 0, which is NaN rather than an exception.
            return accum / count;
        }

        public static float Mean(float[] array)
        {
            return Mean(array, 0, array.Length);
        }

        public static float Sum(float[] array, int startIndex, int count)
        {
            float accum = 0.0f;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                accum += array[i];
            }
            return accum;
        }

        public static float Sum(this float[] array)
        {
            return Sum(array, 0, array.Length);
        }

        public static float Product(float[] array, int startIndex, int count)
        {
            // Seeded with 1, the multiplicative identity, so an empty slice yields 1 and a single
            // element yields itself.
            float accum = 1.0f;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                accum *= array[i];
            }
            return accum;
        }

        public static float Product(this float[] array)
        {
            return Product(array, 0, array.Length);
        }

        public static float MeanSquare(float[] array, int startIndex, int count)
        {
            float accum = 0.0f;
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                // Each element is squared before summing, e.g. {1, 2, 3} gives (1 + 4 + 9) / 3 ≈
                // 4.667.
                accum += array[i] * array[i];
            }
            return accum / count;
        }

        public static float MeanSquare(float[] array)
        {
            return MeanSquare(array, 0, array.Length);
        }

    }
}
