/*
 * Declares the root patch pin factory. It creates data sources, data sinks with or without a
 * default, sink collectors and event pins, and it sets an order for each pin.
 */
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public interface IRootPatchPinFactory : IPinFactory, IEventPinFactory
    {
        IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata);
        IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata);
        IDataSink<T> CreateDataSinkWithDefault<T>(PropertyMetadata metadata, T defaultValue);
        IDataCollector<T> CreateSinkCollector<T>(PropertyMetadata metadata);

        void SetOrder(object pin, int order);
    }
}
