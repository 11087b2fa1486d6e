/*
 * Gives direct access to the array that stores a collection's elements.
 */
namespace SeldaVik.Core
{
    public interface IBackendArray<T>
    {
        T[] Buffer { get; }
    }
}
