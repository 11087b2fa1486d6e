/*
 * Hands out long handles that index into a growing array of struct values, and reuses released
 * handles first. One lock guards three things: a stack of free indices, a parallel array of
 * allocation flags and the data array. Allocation pops a free index; when none remain, both arrays
 * double in size and the new indices are pushed. Release pushes the index back and clears its
 * flag, so the next allocation returns the most recently released handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SeldaVik.Core.Collections
{
    public sealed class GrowableHandleAllocator<TData> where TData : struct
    {
        private object syncRoot = new object();

        private TData[] handleArray;

        private Stack<long> freeHandles;

        private bool[] allocatedHandleState;

        public GrowableHandleAllocator(int initialCapacity)
        {
            if (initialCapacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "must be greater than zero");
            }
            this.handleArray = new TData[initialCapacity];
            this.allocatedHandleState = new bool[initialCapacity];
            this.freeHandles = new Stack<long>(initialCapacity);

            // Pushing from the top index down leaves 0 on top, so fresh handles come out in
            // ascending order: 0, 1, 2.
            for (long i = initialCapacity - 1; i >= 0; i--)
            {
                this.freeHandles.Push(i);
            }
        }

        public int Capacity => this.handleArray.Length;

        public long AllocateHandle(TData data)
        {
            return AllocateHandle(ref data);
        }

        public long AllocateHandle(ref TData data)
        {
            lock (this.syncRoot)
            {
                // Growth doubles the length; e.g. capacity 4 becomes 8, and indices 7 down to 4
                // are pushed so that 4 is popped next.
                if (freeHandles.Count == 0)
                {
                    var oldLength = this.handleArray.Length;
                    var newLength = this.handleArray.Length * 2;

                    Array.Resize(ref this.handleArray, newLength);
                    Array.Resize(ref this.allocatedHandleState, newLength);
                    for (int i = newLength - 1; i >= oldLength; i--)
                    {
                        this.freeHandles.Push(i);
                    }
                }

                var handle = this.freeHandles.Pop();

                // Data stays in the slot after release; only the flag marks the slot free.
                this.handleArray[handle] = data;
                this.allocatedHandleState[handle] = true;

                return handle;
            }
        }

        public bool IsValid(long handle)
        {
            lock (syncRoot)
            {
                if (handle >= this.allocatedHandleState.Length)
                {
                    return false;
                }
                return this.allocatedHandleState[handle];
            }
        }

        public bool TryGetData(long handle, ref TData data)
        {
            lock (syncRoot)
            {
                if (this.allocatedHandleState[handle])
                {
                    data = this.handleArray[handle];
                    return true;
                }
            }

            return false;
        }

        public bool TryRelease(long handle)
        {
            lock (syncRoot)
            {
                // IsValid takes syncRoot again; Monitor locks are reentrant, so the nested lock
                // does not block.
                if (this.IsValid(handle))
                {
                    this.freeHandles.Push(handle);
                    this.allocatedHandleState[handle] = false;
                    return true;
                }
            }
            return false;
        }
    }
}
