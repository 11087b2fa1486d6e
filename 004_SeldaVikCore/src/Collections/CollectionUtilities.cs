namespace SeldaVik.Core.Collections
{
    public static class CollectionUtilities
    {
        /// <summary>
        /// Computes all the prefix sums given the input element count.
        /// The startOffset array must be the same length as elementCount.
        /// </summary>
        /// <param name="elementCount"></param>
        /// <param name="startOffset"></param>
        public static int PrefixSum(int[] elementCount, int[] startOffset)
        {
            int fullSum = 0;
            for (int i = 0; i < elementCount.Length; i++)
            {
                startOffset[i] = fullSum;
                fullSum += elementCount[i];
            }
            return fullSum;
        }
    }
}
