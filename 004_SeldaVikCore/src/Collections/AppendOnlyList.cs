using System;

namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// A simple list-like abstraction wrapping an array to provide fast, concatenative list functionality backed by native arrays.
    /// Intended for use when elements are regularly added to the end of a list, or when the list is regularly read/iterated, with few or no deletions of items.
    /// As performance of raw arrays is slightly better than AppendOnlyList for reading/iteration, use the InternalArrary accessor to access the underlying array
    /// for performance-critical read/iteration code. Use the provided API for writing / adding / removing list elements.
    /// When attempting to add more elements, the AppendOnlyList will automatically create a new, larger array (configurable).
    /// This class is not thread-safe for writing!
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class AppendOnlyList<T>
    {
        private const int DefaultInitialCapcity = 16;

        int count = 0;

        /// <summary>
        /// Number of elements in the list.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        T[] internalArray;

        /// <summary>
        /// The underlying array instance. This is to be used for iteration, so that CLR iteration optimizations can be applied. Only modify this array if you know what you are doing!
        /// </summary>
        public T[] InternalArray { get { return internalArray; } }

        /// <summary>
        /// Index operator for retrieving elements in the list by a specified index.
        /// </summary>
        public T this[int index]
        {
            get { return internalArray[index]; }
            set { internalArray[index] = value; }
        }

        /// <summary>
        /// Creates a new AppendOnlyList with an initial capacity.
        /// </summary>
        /// <param name="initialCapacity">The initial size of the underlying array.</param>
        public AppendOnlyList(int initialCapacity)
        {
            if (initialCapacity < 1) throw new ArgumentOutOfRangeException("initialCapacity", "initial capacity must be at least 1");
            internalArray = new T[initialCapacity];
        }

        /// <summary>
        /// Creates a new AppendOnlyList with default capacity.
        /// </summary>
        public AppendOnlyList() : this(DefaultInitialCapcity) { }

        /// <summary>
        /// Adds an element to the end of the list.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // Growth happens only when the array is full. CheckCapacity doubles it, so with 16
            // slots the 17th add grows it to 32.
            if (count == internalArray.Length)
            {
                //needs to be resized, since it's as least as big than the current capacity
                CheckCapacity(count + 1);
            }

            //no resizing involved at this point, copy element in the internal array and increase count.
            internalArray[count++] = item;
        }

        /// <summary>
        /// Adds a range of elements to the end of this list.
        /// </summary>
        /// <param name="items">The elements to add.</param>
        /// <param name="startOffset">The start index of the elements to add.</param>
        /// <param name="elementCount">Number of elements to add beginning at the start index.</param>
        public void AddRange(T[] items, int startOffset, int elementCount)
        {
            if (elementCount < 0) throw new ArgumentOutOfRangeException("elementCount", "must be greater or equal than 0");
            // With startOffset 2 and elementCount 3, items must hold at least 5 elements.
            if (startOffset + elementCount > items.Length) throw new ArgumentOutOfRangeException("elementCount", "element count must be lower than array size");

            if (count + elementCount > internalArray.Length)
            {
                //needs to be resized
                CheckCapacity(count + elementCount);
            }

            //no resizing involved at this point, copy elements to the internal array and increase count.
            for (int i = 0; i < elementCount; i++)
                internalArray[count++] = items[i + startOffset];
        }

        /// <summary>
        /// Adds a set of elements to the end of this list.
        /// </summary>
        /// <param name="items">The elements to add.</param>
        public void AddRange(T[] items)
        {
            AddRange(items, 0, items.Length);
        }

        /// <summary>
        /// Removes all elements in this list.
        /// </summary>
        public void Clear()
        {
            // Old references stay in the array and are overwritten by later adds, so they are not
            // released for collection.
            count = 0;
        }
        /// <summary>
        /// Sets the new size of the underlying array, allocating a new one if needed.
        /// The underlying array will always be of the specified size or bigger.
        /// After the list has been resized, Count values remains the same as before.
        /// </summary>
        /// <param name="newSize"></param>
        public void SetCapacity(int newSize)
        {
            CheckCapacity(newSize);
        }

        /// <summary>
        /// Never shrinks. The array doubles until it holds newSize, for example 16 becomes 64 for a
        /// request of 40. Only the first count elements are copied.
        /// </summary>
        private void CheckCapacity(int newSize)
        {
            if (newSize < 1) throw new ArgumentOutOfRangeException("newSize", "size must be at least 1");

            int arraySize = internalArray.Length;

            while(newSize > arraySize)
            {
                arraySize *= 2;
            }

            if(arraySize != internalArray.Length)
            {
                var newArray = new T[arraySize];
                Array.Copy(internalArray, newArray, count);
                internalArray = newArray;
            }
        } 




    }
}
