using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Container for Vixen spreads and interface tpyes.
/// 
/// A spread is basically a list with a current length (slicecount) which might be different from the overall size of the list.
/// </summary>
namespace SeldaVik.Core.Collections
{
    public static class ISpreadReaderExtensions
    {
        /// <summary>
        /// Copies all values in the spread to a new array. Values are copied with an indexer, so infinite spreads will return a packed array, and there
        /// will be unnecessary memory copying if the spreads used its backend array previously in a native way. Use the ToArrayWithNative extension method to prevent additional copying.
        /// </summary>
        public static T[] CopyToArray<T>(this ISpreadReader<T> reader)
        {
            var ret = new T[reader.SliceCount];

            for (int i = 0; i < reader.SliceCount; i++)
            {
                ret[i] = reader[i];
            }

            return ret;
        }

        /// <summary>
        /// Returns all values in the spread in form of an array. If the backing store is a native spread, it just returns a reference to its backing array. Otherwise, it will copy all items.
        /// </summary>
        public static T[] ToArrayWithNative<T>(this ISpreadReader<T> reader)
        {
            // The returned buffer may be longer than SliceCount and is shared with the spread, so
            // writing to it changes the spread.
            if(reader is Spread<T>)
            {
                var spread = reader as Spread<T>;
                return spread.Buffer;
            }
            else
            {
                return reader.CopyToArray();
            }
        }

        public static List<T> CopyToList<T>(this ISpreadReader<T> reader)
        {
            var ret = new List<T>(reader.SliceCount);

            for (int i = 0; i < reader.SliceCount; i++)
            {
                ret.Add(reader[i]);
            }

            return ret;
        }


        /// <summary>
        /// Copies raw buffers without wrapping, so the reader's buffer must hold SliceCount items.
        /// </summary>
        public static void WriteTo<T>(this ISpreadReader<T> reader, ISpreadWriter<T> writer)
        {
            writer.SliceCount = reader.SliceCount;

            var writeBuffer = writer.Buffer;
            var readBuffer = reader.Buffer;
            for (int i = 0; i < reader.SliceCount; i++)
            {
                writeBuffer[i] = readBuffer[i];
            }
        }

        public static bool Contains<T>(this ISpreadReader<T> reader, T value) where T:struct
        {
            for (int i = 0; i < reader.SliceCount; i++)
            {
                if (reader[i].Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Array.Resize keeps the same array when the length already matches, and replaces the
        /// caller's reference when it does not.
        /// </summary>
        public static void ResizeAndCopy<T>(this ISpreadReader<T> reader, ref T[] destArray)
        {
            if(reader.SliceCount != destArray.Length)
            {
                Array.Resize(ref destArray, reader.SliceCount);
            }

            for (int i = 0; i < reader.SliceCount; i++)
            {
                destArray[i] = reader[i];
            }
        }

        /// <summary>
        /// sliceCount may exceed the reader's count. Whether the indexer wraps or throws depends on
        /// the reader. The sum can overflow without a check.
        /// </summary>
        public static int Sum(this ISpreadReader<int> reader, int sliceCount)
        {
            var sum = 0;
            for (int j = 0; j < sliceCount; j++)
            {
                sum += reader[j];
            }
            return sum;
        }
    }
}
