/*
 * Keeps the latest pushed values newest-first in a fixed-size array, dropping the oldest when
 * full.
 */
using System;
using System.Linq;

namespace SeldaVik.Core.Collections
{
    public sealed class PushQueue<T>
    {
        T[] data;
        public T[] Data { get { return data; } }

        public int ElementCount { get; private set; }

        public PushQueue(int maxElements, T initial)
        {
            data = new T[maxElements];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = initial;
            }
        }

        public PushQueue(int maxElements): this(maxElements, default(T))
        {
        }

        /// <summary>
        /// Shifts every slot right by one, so each push costs O(capacity). With capacity 3, pushing
        /// a, b, c, d leaves {d, c, b} and ElementCount 3.
        /// </summary>
        public void Push(T element)
        {
            for (int i = data.Length - 1; i > 0; i--)
            {
                data[i] = data[i - 1];
            }
            data[0] = element;
            ElementCount++;
            ElementCount = Math.Min(ElementCount, data.Length);
        }

        /// <summary>
        /// Returns the newest ElementCount values, newest first.
        /// </summary>
        public T[] ToArray()
        {
            var ret = new T[ElementCount];
            Array.Copy(data, ret, ElementCount);
            return ret;
        }
    }
}
