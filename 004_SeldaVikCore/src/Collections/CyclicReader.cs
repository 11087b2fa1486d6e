/*
 * Wraps a raw pointer to unmanaged elements and returns element pointers, with the index wrapped
 * by modulo.
 */
using System.Runtime.CompilerServices;

namespace SeldaVik.Core.Collections
{
    public unsafe struct CyclicReader<T>
            where T : unmanaged
    {
        private unsafe T* ptr;

        private int elementCount;

        public CyclicReader(T* ptr, int elementCount)
        {
            this.ptr = ptr;
            this.elementCount = elementCount;
        }

        /// <summary>
        /// With elementCount 4, Get(5) points at element 1; a count of zero makes the modulo throw
        /// DivideByZeroException.
        /// </summary>
        public T* Get(int i)
        {
            return &(this.ptr[i % elementCount]);
        }
    }
}
