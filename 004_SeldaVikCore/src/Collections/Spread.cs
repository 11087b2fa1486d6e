/*
 * An array-backed list whose logical length, SliceCount, is kept apart from the buffer: the
 * indexer, enumerator, CopyTo and Clone act on the first SliceCount items, while Buffer exposes
 * the raw array. Raising SliceCount reallocates the buffer and lowering it only changes the count,
 * so items past the count stay in the buffer. Set and the (buffer, sliceCount) constructor adopt
 * the caller's array itself, so writes through either side are visible to the other.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// List-like collection of values with an internal current-size.
    /// Internally uses an array as its backing store.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class Spread<T> : ISpreadWriter<T>, ISpreadReader<T>, ISliceCount, IBackendArray<T>, IReadOnlyList<T>, ICollection, ICloneable
    {
        T[] buffer = new T[0];

        public string Name { get; set; }

        public Spread()
        {         
        }

        public Spread(T[] buffer, int sliceCount)
        {
            this.buffer = buffer;
            this.sliceCount = sliceCount;
        }

        /// <summary>
        /// Starts from the empty buffer and grows it through SliceCount; 0 leaves it empty.
        /// </summary>
        public Spread(int initialSize)
        {
            if (initialSize < 0) throw new ArgumentOutOfRangeException("initialSize", "must be greater or equal than zero");
            SliceCount = initialSize;
        }
        public void Set(T[] buffer, int sliceCount)
        {
            this.buffer = buffer;
            this.sliceCount = sliceCount;
        }

        /// <summary>
        /// Setting SliceCount first ensures slot 0 exists when the buffer was empty.
        /// </summary>
        public void SetScalar(T value)
        {
            SliceCount = 1;
            buffer[0] = value;
        }

        public Spread(IEnumerable<T> initialData)
        {
            if (initialData == null) throw new ArgumentNullException("initialData");

            buffer = initialData.ToArray();
            sliceCount = buffer.Length;
        }

        int sliceCount;
        public int SliceCount
        {
            get
            {
                return sliceCount;
            }
            // Any increase resizes the buffer to exactly value elements, even when it was already
            // larger: a buffer of 10 with SliceCount 2 set to 5 becomes 5 long. A decrease leaves
            // the buffer as it is.
            set
            {
                if (value > sliceCount)
                {
                    //might need resizing
                    Array.Resize(ref buffer, value);
                }
                sliceCount = value;
            }
        }

        public int Count => sliceCount;
        public int Capacity => buffer.Length;

        #region IEnumerable plumbing

        /// <summary>
        /// Enumerates the backing buffer up to SliceCount, like Count and
        /// CopyTo.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return buffer.Take(sliceCount).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region ICollection plumbing

        public void CopyTo(Array array, int index)
        {
            Array.Copy(buffer, 0, array, index, sliceCount);
        }

        public bool ComparePerElement(Spread<T> other)
        {
            return SpreadUtilities.CompareValue(this, other);
        }

        public bool IsDefault => true; 

        public T[] Buffer => buffer;


        /// <summary>
        /// Each call returns the same object, so locking on it synchronizes callers.
        /// </summary>
        public object SyncRoot => syncRoot;

        private readonly object syncRoot = new Object();

        public bool IsSynchronized => false; 

        public T this[int i]
        {
            get
            {
                return buffer[Utilities.InfiniteModIndexer(i, sliceCount)];
            }
            set
            {
                buffer[Utilities.InfiniteModIndexer(i, sliceCount)] = value;
            }
        }

        /// <summary>
        /// The returned reference points into the current buffer; after a SliceCount increase
        /// reallocates it, the reference still targets the old array.
        /// </summary>
        public ref T GetSliceRef(int i)
        {
            return ref buffer[Utilities.InfiniteModIndexer(i, sliceCount)];
        }

        #endregion

        /// <summary>
        /// Copies items through the indexer into a fresh buffer of sliceCount length, so the clone
        /// shares no array with this spread, though reference-type items are shared; Name is not
        /// copied.
        /// </summary>
        public object Clone()
        {
            var clone = new Spread<T>(sliceCount);
            ISpreadWriterExtensions.AssignFrom(clone, this);
            return clone;
        }

        public static Spread<T> SingleItem(T item)
        {
            var s = new Spread<T>(1);
            s[0] = item;
            return s;
        }

        public static Spread<T> SingleItemDefault()
        {
            var s = new Spread<T>(1);
            s[0] = default(T);
            return s;
        }

        
    }
}
