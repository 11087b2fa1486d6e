/*
 * Read-only wrapper over an IReadOnlyList whose indexer wraps indices that run past the end.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public sealed class ReadOnlySpread<T> : IReadOnlyList<T>
    {
        IReadOnlyList<T> data;

        public ReadOnlySpread(IReadOnlyList<T> data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
        }

        /// <summary>
        /// With Count 3, index 4 reads data[1]; a negative index stays negative under C#'s % and is
        /// passed on as such.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return data[index%data.Count];
            }
        }

        public int Count
        {
            get
            {
                return data.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Enumeration yields the underlying items once each, without wrapping.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
