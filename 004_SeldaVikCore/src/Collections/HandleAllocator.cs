using System;

namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// Fast handle allocator with O(1) create/remove
    /// </summary>
    public class HandleAllocator
    {
        public const int InvalidHandle = -1;

        int[] lookupArray;
        int[] denseArray;
        int capacity;
        int elementCount = 0;

        public int ElementCount { get { return elementCount; } }

        public int[] DenseArray { get { return denseArray; } }

        public HandleAllocator(int capacity = 4096)
        {
            // Handles always lie in [0, capacity) and are recycled.
            if (capacity <= 0) throw new ArgumentOutOfRangeException("capacity", "must be greater than 0");
            this.capacity = capacity;
            lookupArray = new int[capacity];
            denseArray = new int[capacity];

            //Initialize the denseArray to 0...n-1
            for (int i = 0; i < capacity; i++)
            {
                lookupArray[i] = InvalidHandle;
                denseArray[i] = i;
            }
        }

        /// <summary>
        /// Create a new handle. Handle allocation and remove is O(1) with this allocator.
        /// </summary>
        /// <returns>Returns -1 (InvalidHandle), if the allocator is at max capacity.</returns>
        public int Create()
        {
            if (elementCount < capacity)
            {
                int originalIndex = elementCount;
                elementCount++;
                int handle = denseArray[originalIndex];
                lookupArray[handle] = originalIndex;
                return handle;
            }
            else
            {
                return InvalidHandle;
            }
        }

        /// <summary>
        /// Swap-removes. If handle 3 sits at dense index 1 and handle 7 is last, 7 moves to index 1
        /// and 3 moves into the freed tail slot.
        /// </summary>
        public void Remove(int handle)
        {
            if (handle < 0 || handle >= capacity) throw new ArgumentOutOfRangeException("handle", "must be between 0 and capacity");

            int index = lookupArray[handle];
            // Catches a double remove or a handle that was never created.
            if (index == InvalidHandle) throw new System.InvalidOperationException("this handle is not valid");

            elementCount--;

            //Swap the handle with the last element in denseArray
            int lastHandle = denseArray[elementCount];
            denseArray[elementCount] = handle;
            //Update the handle lookup that is being swapped
            lookupArray[lastHandle] = index;
            //move the last handle into the slot of the deleted handle
            denseArray[index] = lastHandle;
            //Store a "dead" index for the deleted handle
            lookupArray[handle] = InvalidHandle;
        }
    }
}
