/*
 * List that refuses null and ignores an item already present by Contains, which uses the default
 * equality of T; items keep insertion order and each Add scans the list linearly.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;

    public sealed class UniqueNonNullList<T> where T : class
    {
        public T this[int index] => this.data[index];

        public void Remove(T item) => this.data.Remove(item);

        public bool Contains(T item) => this.data.Contains(item);

        public int Count => this.data.Count;

        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!this.data.Contains(item))
            {
                this.data.Add(item);
            }
        }

        private List<T> data = new List<T>();
    }
}
