namespace SeldaVik.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Disposal, swap, wrapped indexing and aligned native memory helpers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Disposes the object if not null and sets the reference to its default value.
        /// </summary>
        public static void SafeDispose<T>(ref T obj) where T : IDisposable
        {
            if (obj != null)
            {
                obj.Dispose();
                obj = default(T);
            }
        }

        /// <summary>
        /// Disposes every non null element; the collection itself is left as it is. A null collection is ignored.
        /// </summary>
        public static void SafeDisposeAll<T>(IEnumerable<T> elements) where T : IDisposable
        {
            if (elements == null) return;
            foreach (var element in elements)
            {
                if (element != null) element.Dispose();
            }
        }

        /// <summary>
        /// Disposes the object when it implements <see cref="IDisposable"/>.
        /// </summary>
        public static void DisposeIfNeeded(this object obj)
        {
            var disposable = obj as IDisposable;
            if (disposable != null) disposable.Dispose();
        }

        /// <summary>
        /// Wraps any index, negative ones included, into [0, count): -1 gives count - 1.
        /// </summary>
        public static int InfiniteModIndexer(int index, int count)
        {
            int mod = index % count;
            return mod < 0 ? mod + count : mod;
        }

        public static void Swap<T>(ref T left, ref T right)
        {
            T temp = left;
            left = right;
            right = temp;
        }

        /// <summary>
        /// Allocates aligned native memory filled with zeros; release it with <see cref="FreeMemory"/>.
        /// </summary>
        public static IntPtr AllocateMemoryZero(int sizeInBytes, int align = 16)
        {
            return SharpDX.Utilities.AllocateClearedMemory(sizeInBytes, 0, align);
        }

        public static void FreeMemory(IntPtr alignedBuffer)
        {
            SharpDX.Utilities.FreeMemory(alignedBuffer);
        }

        /// <summary>
        /// True for a null list or one with no items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(System.Collections.Generic.IReadOnlyCollection<T> items)
        {
            return items == null || items.Count == 0;
        }
    }
}
