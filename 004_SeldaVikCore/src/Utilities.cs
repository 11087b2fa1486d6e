namespace SeldaVik.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Disposal, swap and aligned native memory helpers shared by the graphics code.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Disposes the object when it is not null and clears the reference.
        /// </summary>
        public static void SafeDispose<T>(ref T disposable) where T : class, IDisposable
        {
            if (disposable != null)
            {
                disposable.Dispose();
                disposable = null;
            }
        }

        /// <summary>
        /// Disposes every non-null element and clears its slot; a null list is ignored.
        /// </summary>
        public static void SafeDisposeAll<T>(IList<T> disposables) where T : class, IDisposable
        {
            if (disposables == null)
            {
                return;
            }

            for (int i = 0; i < disposables.Count; i++)
            {
                if (disposables[i] != null)
                {
                    disposables[i].Dispose();
                    disposables[i] = null;
                }
            }
        }

        /// <summary>
        /// Disposes the object when it implements IDisposable.
        /// </summary>
        public static void DisposeIfNeeded(object instance)
        {
            (instance as IDisposable)?.Dispose();
        }

        public static void Swap<T>(ref T left, ref T right)
        {
            T temp = left;
            left = right;
            right = temp;
        }

        /// <summary>
        /// Allocates native memory aligned to the given boundary and filled with zeros; release it
        /// with FreeMemory.
        /// </summary>
        public static IntPtr AllocateMemoryZero(int sizeInBytes, int align)
        {
            return SharpDX.Utilities.AllocateClearedMemory(sizeInBytes, 0, align);
        }

        public static void FreeMemory(IntPtr pointer)
        {
            SharpDX.Utilities.FreeMemory(pointer);
        }
    }
}
