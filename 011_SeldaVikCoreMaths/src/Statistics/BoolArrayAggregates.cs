/*
 * Reports whether every element, or at least one, of a bool array or of the slice from startIndex
 * for count elements is true; the extension overloads run the slice versions over the whole array.
 */
namespace SeldaVik.Core.Maths.Statistics
{
    public static class BoolArrayAggregates
    {
        public static bool AllTrue(bool[] array, int startIndex, int count)
        {
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                if (!array[i])
                    return false;

            }
            // Reached only when no false element was found; with count 0 the loop is skipped, so
            // AllTrue returns true while AnyTrue returns false.
            return true;
        }

        public static bool AllTrue(this bool[] array)
        {
            return AllTrue(array, 0, array.Length);
        }

        public static bool AnyTrue(bool[] array, int startIndex, int count)
        {
            int end = startIndex + count;
            for (int i = startIndex; i < end; i++)
            {
                if (array[i])
                    return true;
            }
            return false;
        }

        public static bool AnyTrue(this bool[] array)
        {
            return AnyTrue(array, 0, array.Length);

        }
    }
}
