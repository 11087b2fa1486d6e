/*
 * Readable value with a default setter and calls to attach or remove an IDataSource controller.
 */
namespace SeldaVik.Core
{
    public interface IDataSink<T>
    {
        T Value { get; }
        void SetDefault(T defaultValue);
        void AppendController(IDataSource<T> dataSource);
        void RemoveController();
    }
}
