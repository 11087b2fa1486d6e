/*
 * Extension helpers for lists: cyclic reads that wrap an index through
 * Utilities.InfiniteModIndexer with the list count, neighbour swaps located by item, and an append
 * that skips nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Collections
{
    public static class ListExtentionMethods
    {
        public static T NextCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var indexMod = Utilities.InfiniteModIndexer(index + 1, list.Count);
            return list[indexMod];
        }

        public static T PreviousCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var indexMod = Utilities.InfiniteModIndexer(index - 1, list.Count);
            return list[indexMod];
        }

        public static T ReadCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var indexMod = Utilities.InfiniteModIndexer(index, list.Count);
            return list[indexMod];
        }

        /// <summary>
        /// Indices are not checked here; an out-of-range index throws from the List indexer.
        /// </summary>
        public static void Swap<T>(this List<T> list, int index1, int index2)
        {
            var lastitem = list[index1];
            list[index1] = list[index2];
            list[index2] = lastitem;
        }

        /// <summary>
        /// IndexOf finds the first occurrence by default equality; the method returns false without
        /// changes when the item is absent or already first.
        /// </summary>
        public static bool TrySwapWithPrevious<T>(this List<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index == -1 || index == 0) return false;
            var prevIndex = index - 1;
            Swap(list, index, prevIndex);
            return true;
        }

        /// <summary>
        /// Returns false without changes when the item is absent or already last.
        /// </summary>
        public static bool TrySwapWithNext<T>(this List<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index == -1 || index == list.Count - 1) return false;
            var nextIndex = index + 1;
            Swap(list, index, nextIndex);
            return true;
        }

        /// <summary>
        /// Appends to and returns the same list rather than a new one; a null items array, or any
        /// null element, is skipped.
        /// </summary>
        public static List<T> ConcatNotNull<T>(this List<T> list, params T[] items)
        {
            if (items == null) return list;

            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null) list.Add(items[i]);
            }

            return list;
        }
    }
}
