/*
 * Two array-backed spread readers that share one view: the buffer may hold slots beyond the live
 * count, enumeration and CopyTo cover only the first count entries, and the indexer passes the
 * index and the count to Utilities.InfiniteModIndexer. SpreadAppender owns its buffer and grows it
 * as elements are appended, and ResetCounter lets the same storage be refilled without
 * reallocating. SpreadReference instead adopts the array and length a caller hands it, keeping
 * that array itself rather than a copy.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class SpreadAppender<T> : ISpreadAppender<T>, ISpreadReader<T>, IBackendArray<T>, IReadOnlyList<T>, System.Collections.ICollection
    {
        /// <summary>
        /// Number of live elements; buffer.Length may exceed it, and entries past it are either
        /// default or left over from before ResetCounter.
        /// </summary>
        private int elementCount;

        public string Name { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null, so Buffer, enumeration and CopyTo need no
        /// null checks before the first Append.
        /// </summary>
        private T[] buffer = new T[0];

        public SpreadAppender()
        {
        }

        /// <summary>
        /// The initial size sets the count and allocates a buffer of that many default entries.
        /// </summary>
        public SpreadAppender(int initialSize)
        {
            if (initialSize < 0)
                throw new ArgumentOutOfRangeException(nameof(initialSize), "must be greater or equal than zero");
            // Count equals initialSize at once, so new SpreadAppender<int>(3) holds three zeros
            // and the next Append grows the buffer to 6 and writes at index 3.
            this.buffer = new T[initialSize];
            this.elementCount = initialSize;
        }

        public int SliceCount => this.elementCount;

        public int Count => this.elementCount;

        public void SetDefault(T defaultValue)
        {
        }

        /// <summary>
        /// Take limits enumeration to the live count, so spare capacity and leftover entries are
        /// never yielded.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => this.buffer.Take(this.elementCount).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Copies only the first elementCount entries from buffer index 0; the target must have
        /// that much room from index onward.
        /// </summary>
        public void CopyTo(Array array, int index) => Array.Copy(this.buffer, 0, array, index, this.elementCount);

        public void ResetCounter()
        {
            // Only the count is cleared; the buffer and its old entries stay, so later appends
            // overwrite them in place without allocating.
            this.elementCount = 0;
        }

        public void SetMaximumSize(int maximumSize)
        {
            // Only grows the buffer and never touches the count: a buffer of 8 asked for 4 stays
            // at 8, while one asked for 20 becomes 20.
            if (maximumSize > this.buffer.Length)
            {
                Array.Resize(ref this.buffer, maximumSize);
            }
        }

        public void Append(ref T element)
        {
            // Grows whenever fewer than two free slots remain, so a spare slot always exists after
            // the write. From empty: length 0 gives Max(0, 2) = 2; then at count 1 of length 2 it
            // grows to Max(4, 3) = 4; at count 3 of length 4 it grows to 8.
            if (this.elementCount >= this.buffer.Length - 1)
            {
                Array.Resize(ref this.buffer, Math.Max(this.buffer.Length * 2, this.elementCount + 2));
            }

            this.buffer[this.elementCount++] = element;
        }

        /// <summary>
        /// Satisfies ISpreadAppender's by-value Append by forwarding the local copy to the ref
        /// overload.
        /// </summary>
        public void Append(T element)
        {
            this.Append(ref element);
        }

        public void AppendRange(T[] elements)
        {
            // Appends one element at a time through the growth check, so a long array can trigger
            // several resizes; a null array throws NullReferenceException.
            for (var i = 0; i < elements.Length; i++)
            {
                this.Append(ref elements[i]);
            }
        }

        public bool IsDefault => true;
        /// <summary>
        /// Exposes the raw backing array, slots past Count included; readers must bound themselves
        /// by SliceCount, and the reference changes after any resize.
        /// </summary>
        public T[] Buffer => this.buffer;
        public object SyncRoot { get; } = new object();
        public bool IsSynchronized => false;

        public T this[int i] => this.buffer[Utilities.InfiniteModIndexer(i, this.elementCount)];
    }

    /// <summary>
    /// Wraps an array handed in by Set without copying it, so later writes to that array by its
    /// owner show through this reader.
    /// </summary>
    public sealed class SpreadReference<T> : ISpreadReference<T>, ISpreadReader<T>, IBackendArray<T>, IReadOnlyList<T>, System.Collections.ICollection
    {
        private int elementCount;

        public string Name { get; set; }
        private T[] buffer = new T[0];

        public SpreadReference()
        {
        }

        public int SliceCount => this.elementCount;

        public int Count => this.elementCount;

        public void SetDefault(T defaultValue)
        {
        }

        public void Set(T[] buffer, int length)
        {
            // A null buffer resets to an empty array and a zero count, and length is then ignored.
            if (buffer == null)
            {
                this.buffer = new T[0];
                this.elementCount = 0;
            }
            else
            {
                // Length may be shorter than the array: Set on an array of 10 with length 4
                // exposes only the first four entries.
                if (length < 0 || length > buffer.Length)
                    throw new ArgumentOutOfRangeException(nameof(length), "Must be between 0 and buffer length");
                this.buffer = buffer;
                this.elementCount = length;
            }
        }

        public IEnumerator<T> GetEnumerator() => this.buffer.Take(this.elementCount).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

        public void CopyTo(Array array, int index) => Array.Copy(this.buffer, 0, array, index, this.elementCount);

        public bool IsDefault => true;
        public T[] Buffer => this.buffer;
        public object SyncRoot { get; } = new object();
        public bool IsSynchronized => false;

        public T this[int i] => this.buffer[Utilities.InfiniteModIndexer(i, this.elementCount)];
    }
}
