/*
 * Contract for something attached to and detached from an item of type T.
 */
namespace SeldaVik.Core
{
    public interface IBehaviour<T>
    {
        void Attach(T item);
        void Detach(T item);
    }
}
