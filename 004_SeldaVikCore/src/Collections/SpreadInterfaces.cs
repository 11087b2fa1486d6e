/*
 * Contracts for spreads: a shared slice count, an appender with reset, capacity and append calls,
 * a reader with indexed and raw buffer access, a reference that adopts an array and length, and a
 * writer with a settable count.
 */
namespace SeldaVik.Core.Collections
{
    public interface ISliceCount
    {
        int SliceCount { get; }
    }

    public interface ISpreadAppender<T>
    {
        string Name { get; set; }
        void ResetCounter();
        void SetMaximumSize(int maximumSize);
        void Append(T element);
        void AppendRange(T[] elements);
    }

    public interface ISpreadReader<T> : ISliceCount
    {
        string Name { get; set; }

        T this[int i] { get; }

        T[] Buffer { get; }

        bool IsDefault { get; }
    }
    
    public interface ISpreadReference<T>
    {
        string Name { get; set; }
        void Set(T[] buffer, int length);
    }

    public interface ISpreadWriter<T>
    {
        string Name { get; set; }

        T this[int index] { get; set; }

        T[] Buffer { get; }
        int SliceCount { get; set; }
    }
}
