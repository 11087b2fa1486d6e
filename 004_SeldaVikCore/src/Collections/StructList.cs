/*
 * Growable list of value types over an array that it exposes directly. Add and AddRange check
 * capacity first, and when short CheckCapacity doubles the array length until it fits and copies
 * the live prefix across. Clear, RemoveLast and RemoveAt only lower the count, so old values stay
 * in the array; the indexer and InternalArray work on the raw array, bounded by its length rather
 * than by Count.
 */
namespace SeldaVik.Core.Collections
{
    using System;

    public sealed class StructList<T> where T : struct
    {
        private const int DefaultInitialCapcity = 16;
        private int count;
        private T[] internalArray;

        /// <summary>
        /// Capacity must be at least 1 because growth doubles the current length, and doubling 0
        /// never reaches a larger size.
        /// </summary>
        public StructList(int initialCapacity)
        {
            if (initialCapacity < 1)
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "initial capacity must be at least 1");
            this.internalArray = new T[initialCapacity];
        }

        public StructList() : this(StructList<T>.DefaultInitialCapcity)
        {
        }

        public int Count => this.count;

        /// <summary>
        /// Returns the live array itself; growth replaces it, so a reference taken before Add or
        /// AddRange can end up detached from the list.
        /// </summary>
        public T[] InternalArray => this.internalArray;

        /// <summary>
        /// Bounds come from the array length, not Count: with count 2 and capacity 16, index 5
        /// reads a leftover or default value without throwing.
        /// </summary>
        public T this[int index]
        {
            get { return this.internalArray[index]; }
            set { this.internalArray[index] = value; }
        }

        public void Add(T item)
        {
            //check capacity here 
            if (this.count == this.internalArray.Length)
            {
                // Grows only when full: capacity 16 at count 16 doubles to 32 before writing index
                // 16.
                this.CheckCapacity(this.count + 1);
            }

            this.internalArray[this.count++] = item;
        }

        public void AddRange(T[] items, int startOffset, int elementCount)
        {
            if (elementCount < 0)
                throw new ArgumentOutOfRangeException(nameof(elementCount), "must be greater or equal than 0");
            // The sum check keeps reads inside items: an array of length 10 with offset 7 allows
            // count 3 but throws for count 4.
            if (startOffset + elementCount > items.Length)
                throw new ArgumentOutOfRangeException(nameof(elementCount), "element count must be lower than array size");

            //check capacity here 
            if (this.count + elementCount > this.internalArray.Length)
            {
                // One growth covers the whole range: capacity 16 holding 10 that receives 40 more
                // doubles twice to 64 before copying.
                this.CheckCapacity(this.count + elementCount);
            }

            for (var i = 0; i < elementCount; i++)
            {
                this.internalArray[this.count++] = items[i + startOffset];
            }
        }

        public void AddRange(T[] items)
        {
            this.AddRange(items, 0, items.Length);
        }

        public void RemoveLast()
        {
            // An empty list is left as is; the removed value stays in the array until overwritten.
            if (this.count > 0)
                this.count--;
        }

        public void RemoveAt(int index)
        {
            // An empty list returns before the index check, so any index is accepted without error
            // when Count is 0.
            if (this.count == 0) return;
            if (index < 0 || !(index < this.count))
                throw new ArgumentOutOfRangeException(nameof(index), "must be within 0 and count -1");
            //copy elements until count - 2
            for (var i = index; i < this.count - 1; i++)
            {
                this.internalArray[i] = this.internalArray[i + 1];
            }

            // The last slot keeps its old value and only the count shrinks: removing index 1 from
            // [a, b, c] leaves [a, c, c] with Count 2.
            this.count--;
        }

        /// <summary>
        /// Keeps the array and its contents; only Count resets.
        /// </summary>
        public void Clear() => this.count = 0;

        public void SetCapacity(int newSize)
        {
            // Can only grow: a size at or below the current length leaves the array as is, and a
            // size below 1 throws.
            this.CheckCapacity(newSize);
        }

        private void CheckCapacity(int newSize)
        {
            if (newSize < 1)
                throw new ArgumentOutOfRangeException(nameof(newSize), "size must be at least 1");

            var size = this.internalArray.Length;
            // Doubles from the current length until newSize fits, so capacity 16 asked for 40
            // becomes 64, not 40.
            while (newSize > size)
            {
                size = size * 2;
            }

            if (size != this.internalArray.Length)
            {
                var newArray = new T[size];
                // Only the first count entries move to the new array; slots beyond Count in the
                // old one are dropped.
                Array.Copy(this.internalArray, newArray, this.count);
                this.internalArray = newArray;
            }
        }
    }
}
