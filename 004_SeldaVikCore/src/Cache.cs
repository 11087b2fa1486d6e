/*
 * Defines a key-to-data cache contract and an in-memory implementation backed by a list of
 * key/data pairs. Lookup and store both walk the list and compare keys with the default equality
 * comparer, so each call costs time in proportion to the number of entries, and nothing is ever
 * evicted.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core
{
    public interface ICache<TKey, TData>
        where TKey : IEquatable<TKey>
    {
        bool TryGetData(TKey key, out TData data);

        void SetData(TKey key, TData data);
    }

    public sealed class MemoryCache<TKey, TData> : ICache<TKey, TData>
        where TKey : IEquatable<TKey>
    {
        private class Content
        {
            public TKey Key;

            public TData Data;
        }

        /// <summary>
        /// Holds at most one entry per key, because SetData updates a match instead of adding a new
        /// one.
        /// </summary>
        private List<Content> content = new List<Content>();

        public bool TryGetData(TKey key, out TData data)
        {
            for (int i = 0; i < content.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(content[i].Key, key))
                {
                    data = content[i].Data;
                    return true;
                }
            }

            // On a miss, data is left at its type default, e.g. 0 or null.
            data = default;
            return false;
        }

        /// <summary>
        /// Overwrites the entry whose key matches; otherwise appends at the end, so entries keep
        /// insertion order.
        /// </summary>
        public void SetData(TKey key, TData data)
        {
            for (int i = 0; i < content.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(content[i].Key, key))
                {
                    content[i].Data = data;
                    return;
                }
            }

            var newContent = new Content()
            {
                Key = key,
                Data = data
            };
            content.Add(newContent);
        }
    }
}
