
/*
 * Declares generic creation of typed data sinks, sources and sink collectors, each built from a
 * PropertyMetadata description.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public interface IDataPinFactory2
    {
        IDataSink<T> CreateSink<T>(PropertyMetadata description);
        IDataSource<T> CreateSource<T>(PropertyMetadata description);
        IDataCollector<T> CreateSinkCollector<T>(PropertyMetadata description);
    }
}
