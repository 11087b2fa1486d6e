/*
 * Fixed-capacity array prefilled with an initial value. ElementCount has a private setter and
 * starts at 0, so ToArray returns an empty array until it is raised, while Data exposes the whole
 * prefilled array regardless of the count.
 */
namespace SeldaVik.Core.Collections
{
    using System;

    public sealed class UniquePushQueue<T>
    {
        private T[] data;

        public T[] Data => data;
        public int ElementCount { get; private set; }

        public UniquePushQueue(int maxElements, T initial)
        {
            data = new T[maxElements];
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = initial;
            }
        }

        public UniquePushQueue(int maxElements) : this(maxElements, default(T))
        {
        }

        public T[] ToArray()
        {
            var array = new T[this.ElementCount];
            Array.Copy(data, array, this.ElementCount);
            return array;
        }
    }
}
