using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Container for Vixen spreads and interface tpyes.
/// 
/// A spread is basically a list with a current length (slicecount) which might be different from the overall size of the list.
/// </summary>

namespace SeldaVik.Core.Collections
{
    public static class ISpreadWriterExtensions
    {

        /// <summary>
        /// Writes the content of all readers to the given writer, and copies the read lengths to binsizes
        /// writer must be a different writer from any of the readers
        /// </summary>
        public static void Flatten<T>(this IReadOnlyList<ISpreadWriter<T>> readers, ISpreadWriter<T> writer, ISpreadWriter<int> binSizes)
        {
            // The sizes are set before writing so that WriteTo has room at each offset.
            binSizes.SliceCount = readers.Count;

            int newSliceCount = 0;
            for (int i = 0; i < readers.Count; i++)
            {
                newSliceCount += readers[i].SliceCount;

                binSizes[i] = readers[i].SliceCount;
            }
            writer.SliceCount = newSliceCount;

            int cur = 0;
            for (int i = 0; i < readers.Count; i++)
            {
                readers[i].WriteTo(writer, cur);
                cur += binSizes[i];
            }
        }

        /// <summary>
        /// Writes the content of all spreads return value from the given function to the given writer, and copies the read lengths to binsizes
        /// writer must be a different writer from any of the readers
        /// </summary>
        public static void Flatten<TSubItem,TItem>(this ISpreadReader<TItem> readers, Func<int,TSubItem[]> itemArray, ISpreadWriter<TSubItem> writer, ISpreadWriter<int> binSizes)
        {
            //init binsizes
            binSizes.SliceCount = readers.SliceCount;

            List<TSubItem[]> flatenned = new List<TSubItem[]>();
            int newSliceCount = 0;
            for (int i = 0; i < readers.SliceCount; i++)
            {
                var vec = itemArray(i);
                newSliceCount += vec.Length;
                binSizes[i] = vec.Length;
                flatenned.Add(vec);
            }
            writer.SliceCount = newSliceCount;
            int j = 0;
            for (int i = 0; i < flatenned.Count; i++)
            {
                var vec = flatenned[i];
                for (int k = 0; k < vec.Length; k++)
                {
                    writer[j] = vec[k];
                    j++;
                }
            }
        }

        /// <summary>
        /// copy all items from source to destination
        /// </summary>
        public static void CopyTo<T>(this ISpreadReader<T> source, ISpreadWriter<T> destination)
        {
            destination.SliceCount = source.SliceCount;
            var destBuffer = destination.Buffer;
            var sourceBuffer = source.Buffer;
            for (int i = 0; i < source.SliceCount; i++)
            {
                destBuffer[i] = sourceBuffer[i];
            }
        }

        /// <summary>
        /// copy all items from source to destination
        /// </summary>
        public static void CopyTo<T>(this ISpreadWriter<T> source, ISpreadWriter<T> destination)
        {
            // Setting SliceCount first is what grows the destination buffer to fit.
            destination.SliceCount = source.SliceCount;
            var destBuffer = destination.Buffer;
            var sourceBuffer = source.Buffer;
            for (int i = 0; i < source.SliceCount; i++)
            {
                destBuffer[i] = sourceBuffer[i];
            }
        }

        /// <summary>
        /// write all items from source into the destination at index offset.
        /// </summary>
        public static void WriteTo<T>(this ISpreadWriter<T> source, ISpreadWriter<T> destination, int WriteOffset)
        {
            for (int i = 0; i < source.SliceCount; i++)
            {
                destination[i + WriteOffset] = source[i];
            }
        }

        /// <summary>
        /// Every slice must be non-null. SafeDisposeAll skips nulls. Slices are cleared so the same
        /// objects are not disposed again.
        /// </summary>
        public static void DisposeAll<T>(this ISpreadWriter<T> writer) where T:IDisposable
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                writer[i].Dispose();
                writer[i] = default(T);
            }
        }

        public static void SafeDisposeAll<T>(this ISpreadWriter<T> writer) where T : IDisposable
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                if(writer[i] != null)
                {
                    writer[i].Dispose();
                    writer[i] = default(T);
                }
            }
        }

        /// <summary>
        /// Sets the given object as value of all slices in the spread.
        /// </summary>
        public static void Set<T>(this ISpreadWriter<T> writer, T value)
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                writer.Buffer[i] = value;
            }
        }

        /// <summary>
        /// When the spread shrinks, the dropped slices are not disposed and stay in the backing
        /// buffer.
        /// </summary>
        public static void ResizeAndAppendDefault<T>(this ISpreadWriter<T> writer, int newSize, T defaultValue)
        {
            if (newSize > writer.SliceCount)
            {
                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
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
        /// Existing slices are passed to updateAction and new ones come from createFunc. When the
        /// spread shrinks, the dropped slices get no callback.
        /// </summary>
        public static void UpdateOrAppend<T>(this ISpreadWriter<T> writer, int newSize, Func<int, T> createFunc, Action<int,T> updateAction)
        {
            if (newSize > writer.SliceCount)
            {
                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i,writer[i]);
                }

                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                writer.SliceCount = newSize;
                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i, writer[i]);
                }
            }
        }


        /// <summary>
        /// Resizes the writer keeping its contents. if the sizes goes up the new slices will get created with the given function as default for each new slice.
        /// If the size goes down the last slices will be removed so dispose them beforehand if needed.
        /// </summary>
        public static void ResizeAndAppend<T>(this ISpreadWriter<T> writer, int newSize, Func<int, T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// Resizes the writer keeping its contents. if the sizes goes up the new slices will get created with the given function as default for each new slice.
        /// if the size goes down the last index items are removed. This method might prevent dangling resources so if you need procedural resource allocation you actually need this method.
        /// </summary>
        public static void ResizeAndAppend<T>(this ISpreadWriter<T> writer, int newSize, Func<T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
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
        /// Resizes the writer keeping its contents. if the sizes goes up the new slices will get created with the default constructor for each new slice.
        /// if the size goes down the last index items are removed.
        /// </summary>
        public static void ResizeWithNew<T>(this ISpreadWriter<T> writer, int newSize) where T:new()
        {
            if (newSize > writer.SliceCount)
            {
                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
                {
                    writer[i] = new T();
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// New slice i takes defaultSpread[i], so a reader that wraps indices repeats its values.
        /// </summary>
        public static void ResizeAndAppendDefault<T>(this ISpreadWriter<T> writer, int newSize, ISpreadReader<T> defaultSpread)
        {
            if (newSize > writer.SliceCount)
            {
                var oldCount = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = oldCount; i < writer.SliceCount; i++)
                {
                    writer[i] = defaultSpread[i];
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        public static void AssignFrom<T>(this ISpreadWriter<T> writer, IReadOnlyList<T> source)
        {
            writer.SliceCount = source.Count;

            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }

        public static void AssignFromList<T>(this ISpreadWriter<T> writer, IList<T> source)
        {
            writer.SliceCount = source.Count;
            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }
    }

}
