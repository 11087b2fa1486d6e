/*
 * Extension helpers for arrays: an order-insensitive comparison of value-type arrays and a fill of
 * every slot with one value.
 */
using System;

namespace SeldaVik.Core.Collections
{
    public static class ArrayExtentionMethods
    {
        /// <summary>
        /// Null and empty arrays count as equal to each other; otherwise lengths must match and
        /// each element of array1 must occur somewhere in array2. Occurrences are not counted, so
        /// {1,1,2} and {1,2,2} compare equal.
        /// </summary>
        public static bool CompareUnordered<T>(this T[] array1, T[] array2) where T:struct
        {
            var nullCase1 = (array1 == null || array1.Length == 0);
            var nullCase2 = (array2 == null || array2.Length == 0);

            if (nullCase1 && nullCase2) return true;
            if (nullCase1 != nullCase2) return false;
            if (array1.Length != array2.Length) return false;

            for (int i = 0; i < array1.Length; i++)
            {
                var found = false;
                var first = array1[i];
                for (int j = 0; j < array2.Length; j++)
                {
                    if (first.Equals(array2[j])) found = true;
                }
                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets every element of the array to the value.
        /// </summary>
        public static void Fill<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }
    }
}
