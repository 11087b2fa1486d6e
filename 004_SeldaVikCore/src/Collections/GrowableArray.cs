/*
 * Keeps an array whose capacity only grows and a separate logical Length, so repeated copies of
 * varying size reuse one allocation.
 */
using System;

namespace SeldaVik.Core.Collections
{
    public sealed class GrowableArray<T>
    {
        T[] data;
        int length;

        public GrowableArray(int length)
        {
            data = new T[length];
            this.length = 0;
        }

        public T[] Data { get { return data; } }

        public int Length { get { return length; } }

        /// <summary>
        /// Grows data with Array.Resize only when length exceeds capacity; a smaller length just
        /// lowers Length and leaves older items past it.
        /// </summary>
        public void Copy(T[] source, int length)
        {
            if(length > data.Length)
            {
                Array.Resize(ref data, length);
            }

            this.length = length;
            Array.Copy(source, data, length);
        }

        /// <summary>
        /// copyAction receives the whole backing array and is expected to fill its first length
        /// slots.
        /// </summary>
        public void CopyDelegate(Func<int> getLengthFunc, Action<T[]> copyAction)
        {
            var length = getLengthFunc();
            if (length > data.Length)
            {
                Array.Resize(ref data, length);
            }

            this.length = length;
            copyAction(data);
        }
    }
}
