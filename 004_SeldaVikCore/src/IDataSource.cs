/*
 * Holds one value of type T that can be read and written.
 */
namespace SeldaVik.Core
{
    public interface IDataSource<T>
    {
        T Value { get; set; }
    }
}
