/*
 * Finds which step of a timeline a time falls in, over parallel arrays of key times and items.
 * Both search methods return the index of the last key time not after the given time, clamped to
 * the first and last index. FindIndex needs the times sorted ascending for Array.BinarySearch.
 */
using System;

namespace SeldaVik.Core.Maths.Animation.Curves
{
    public class AnimationSteps<TItem>
    {
        readonly float[] times;
        readonly TItem[] items;

        public int Count => times.Length;

        public AnimationSteps(float[] times, TItem[] items)
        {
            if (times == null)
                throw new ArgumentNullException(nameof(times));
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (times.Length != items.Length)
                throw new ArgumentException("times and items length do not match");
            if (times.Length == 0)
                throw new ArgumentException("empty arrays are not allowed");

            // The arrays are held by reference, not copied, so the caller's later changes show
            // through.
            this.times = times;
            this.items = items;
        }

        public int FindIndex(float time)
        {
            if (times.Length == 1)
                return 0;

            if (time <= times[0])
                return 0;

            if (time >= times[times.Length - 1])
                return times.Length - 1;

            var result = Array.BinarySearch(times, time);
            if (result >= 0)
            {
                return result;
            }
            else
            {
                // With no exact match, BinarySearch returns the complement of the next larger
                // key's index. For times {0, 1, 3} and time 2 that is ~2, which gives step 1.
                return ~result - 1;
            }
        }

        /// <summary>
        /// Same index as FindIndex, found by scanning from the start; quicker for a few keys.
        /// </summary>
        public int FindIndexLinear(float time)
        {
            int index = 0;
            // Advances while the next key has been reached, so a time before the first key yields
            // 0.
            while (index < times.Length - 1 && times[index + 1] <= time)
                index++;
            return index;
        }

        public float TimeAt(int index)
        {
            return times[index];
        }

        public TItem ElementAt(int index)
        {
            return items[index];
        }
    }
}
