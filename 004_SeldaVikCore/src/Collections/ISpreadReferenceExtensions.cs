/*
 * Shortcuts for ISpreadReference.Set: one passes a whole array with its length as count, the other
 * a reader's buffer with its slice count.
 */
using System;

namespace SeldaVik.Core.Collections {
    public static class ISpreadReferenceExtensions
    {
        public static void Set<T>(this ISpreadReference<T> item, T[] array)
        {
            item.Set(array, array.Length);
        }

        public static void AssignReader<T>(this ISpreadReference<T> item, ISpreadReader<T> reader)
        {
            item.Set(reader.Buffer, reader.SliceCount);
        }
    }

}
