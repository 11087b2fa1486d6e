using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Collections
{
    public static class SpreadExtensions
    {
        public static void CopyTo<T>(this Spread<T> source, Spread<T> destination)
        {
            // The destination's count is set first so its buffer is large enough before the copy.
            destination.SliceCount = source.SliceCount;
            var dataBuffer = destination.Buffer;
            var sourceBuffer = source.Buffer;
            for (int i = 0; i < source.SliceCount; i++)
            {
                dataBuffer[i] = sourceBuffer[i];
            }
        }

        /// <summary>
        /// Write a Spread into destination Spread. Make sure the destination is spreadmax large enough
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void WriteTo<T>(this Spread<T> source, Spread<T> destination, int WriteOffset)
        {
            // Writes through the indexer; the destination count must already cover WriteOffset
            // plus the source count.
            for (int i = 0; i < source.SliceCount; i++)
            {
                destination[i + WriteOffset] = source[i];
            }
        }

        /// <summary>
        /// Calls Dispose on each element and sets it to its default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        public static void DisposeAll<T>(this Spread<T> writer) where T : IDisposable
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                var t = writer[i];
                // A null element throws here.
                t.Dispose();
                writer[i] = default(T);
            }
        }

        /// <summary>
        /// Calls Dispose on each element if not null and sets it to its default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        public static void SafeDisposeAll<T>(this Spread<T> writer) where T : IDisposable
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                // With value-type T this null check is always true.
                if (writer[i] != null)
                {
                    var t = writer[i];
                    t.Dispose();
                    writer[i] = default(T);
                }
            }
        }

        /// <summary>
        /// Sets all the values in the Spread to the supplied value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public static void Set<T>(this Spread<T> writer, T value)
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                // Writes the raw buffer up to SliceCount.
                writer.Buffer[i] = value;
            }
        }

        /// <summary>
        /// Append a value to the spread
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public static void Add<T>(this Spread<T> writer, T value)
        {
            // The count is raised first so the buffer holds the new last slot.
            writer.SliceCount += 1;
            writer.Buffer[writer.SliceCount - 1] = value;
        }

        /// <summary>
        /// Resize the Spread to the size specified and set new entries to the default value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="newSize"></param>
        /// <param name="defaultValue"></param>
        public static void ResizeAndAppendDefault<T>(this Spread<T> writer, int newSize, T defaultValue)
        {
            // Shrinking keeps the existing values without disposing them.
            if (newSize > writer.SliceCount)
            {
                var start = writer.SliceCount;
                writer.SliceCount = newSize;

                for (int i = start; i < writer.SliceCount; i++)
                {
                    writer[i] = defaultValue;
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// Resize the spread to the specifed size,
        /// then for every item in the spread call the update Action with the index and item for that index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="newSize"></param>
        /// <param name="updateAction"></param>
        public static void UpdateOrAppend<T>(this Spread<T> writer, int newSize, Func<int, T> createFunc, Action<int, T> updateAction)
        {
            if (newSize > writer.SliceCount)
            {
                // Existing items are updated before growing, so new items never get updateAction.
                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i, writer[i]);
                }
                var start = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = start; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                // resize
                writer.SliceCount = newSize;
                // Only the items kept after shrinking are updated.
                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i, writer[i]);
                }
            }
        }

        /// <summary>
        /// Resize the Spread to the size specified and call the supplied function for entries that must be added
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="newSize"></param>
        /// <param name="createFunc"></param>
        public static void ResizeAndAppend<T>(this Spread<T> writer, int newSize, Func<int, T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var start = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = start; i < writer.SliceCount; i++)
                {
                    // The factory receives the index of the slot it fills.
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// Resize the Spread to the size specified and call the supplied function for entries that must be added
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="newSize"></param>
        /// <param name="createFunc"></param>
        public static void ResizeAndAppend<T>(this Spread<T> writer, int newSize, Func<T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var start = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = start; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc();
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// Resize the Spread to the specified value.  If increasing the size create new instances.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer"></param>
        /// <param name="newSize"></param>
        public static void ResizeWithNew<T>(this Spread<T> writer, int newSize) where T : new()
        {
            if (newSize > writer.SliceCount)
            {
                var start = writer.SliceCount;
                writer.SliceCount = newSize;

                for (int i = start; i < writer.SliceCount; i++)
                {
                    // Each new slot gets its own instance; shrinking does not dispose the removed
                    // ones.
                    writer[i] = new T();
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        public static void AssignFrom<T>(this Spread<T> writer, IReadOnlyList<T> source)
        {
            // Replaces all content; an empty source empties the spread.
            writer.SliceCount = source.Count;
            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }

        public static void AssignFromList<T>(this Spread<T> writer, IList<T> source)
        {
            writer.SliceCount = source.Count;
            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }

        public static void AssignFrom<T>(this Spread<T> writer, IntPtr nativeData, int elementCount) where T : struct
        {
            writer.SliceCount = elementCount;
            if (elementCount > 0)
            {
                // Byte count example: 10 elements of a 16-byte struct is 160 bytes; the native
                // source must hold at least that many.
                var sizeInBytes = elementCount * SharpDX.Utilities.SizeOf<T>();
                // Wraps the managed buffer to get a pointer to it; disposing releases that
                // wrapper.
                var dataStream = DataStream.Create(writer.Buffer, true, true);
                SharpDX.Utilities.CopyMemory(dataStream.DataPointer, nativeData, sizeInBytes);
                dataStream.Dispose();
            }
        }
    }
}
