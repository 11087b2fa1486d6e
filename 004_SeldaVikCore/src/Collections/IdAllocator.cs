using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{

    /// <summary>
    /// basic Allocator Class for Stacking numbers in a given range [zero|..|capacity]
    /// https://gamedev.stackexchange.com/questions/140672/how-to-assign-a-unique-integer-to-uploaded-resources-and-reassign-after-deletion
    /// </summary>
    public class IdAllocator
    {
        public const int InvalidHandle = -1;
        Stack<int> available;
        bool[] slotStatus;

        /// <summary>
        /// Number of handles left until full.
        /// </summary>
        public int Available { get { return available.Count; } }

        public IdAllocator(int capacity = 4096)
        {
            available = new Stack<int>(capacity);
            slotStatus = new bool[capacity];

            for (int i = 0; i < slotStatus.Length; i++)
            {
                slotStatus[i] = false;
            }

            for (int i = capacity - 1; i >= 0; --i)
            {
                //push all the available numbers in range
                available.Push(i);
            }
        }

        /// <returns>Returns a handle or InvalidHandle (-1) if the allocator is full.</returns>
        public int Create()
        {
            if (available.Count > 0)
            {
                int handle = available.Pop();
                slotStatus[handle] = true;
                return handle;
            }
            else
            {
                //no elements left
                return InvalidHandle;
            }


        }

        /// <summary>
        /// The handle must be in [0, capacity), or indexing slotStatus throws
        /// IndexOutOfRangeException. Removing a free id throws InvalidOperationException.
        /// </summary>
        public void Remove(int handle)
        {
            if (slotStatus[handle])
            {
                available.Push(handle);
                slotStatus[handle] = false;
            }
            else
            {
                throw new System.InvalidOperationException("handle was already unavailable");
            }
        }
    }
}
