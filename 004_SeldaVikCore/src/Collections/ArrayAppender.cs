/*
 * Writes items into a caller-owned fixed-size array, tracking the next free index and refusing
 * writes once the array is full.
 */
namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// As a struct, each copy keeps its own counter while sharing the same array.
    /// </summary>
    public struct ArrayAppender<T>
    {
        private T[] data;
        private int internalCounter;

        public int ElementCount => internalCounter;

        public ArrayAppender(T[] data, int initialCounter = 0)
        {
            this.data = data;
            this.internalCounter = initialCounter;
        }

        /// <summary>
        /// Returns false without writing when full; e.g. with a 3-element array and counter 3,
        /// nothing is stored.
        /// </summary>
        public bool Append(ref T element)
        {
            if (internalCounter < data.Length)
            {
                data[internalCounter++] = element;
                return true;
            }
            return false;
        }
    }
}
