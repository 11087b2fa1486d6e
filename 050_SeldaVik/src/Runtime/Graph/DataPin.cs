using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Called with the pin on the other end of a connection.
    /// </summary>
    public delegate void DataPinConnectionDelegate(IDataPinInstance other);

    /// <summary>
    /// A factory to assign Data (value) pins to a NodeInstance. The factory 
    /// resposible for creating, terminating, synchronizing pins along with their creation 
    /// across the network (implementation pending). Returned pin instance will be available 
    /// throughout the framework and will be dispatched during evaluation.
    /// </summary>
    public interface IDataPinFactory
    {
        /// <summary>
        /// Sources produce values and sinks receive them.
        /// </summary>
        IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata);
        /// <summary>
        /// This overload gives the sink a starting value.
        /// </summary>
        IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata, T defaultvalue);
        IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata);
        /// <summary>
        /// A collector sink gathers values from its connections.
        /// </summary>
        IDataCollector<T> CreateDataSinkCollector<T>(PropertyMetadata metadata);
        /// <summary>
        /// Delete takes object, so any pin this factory created can be passed.
        /// </summary>
        void Delete(object pin);
    }
}
