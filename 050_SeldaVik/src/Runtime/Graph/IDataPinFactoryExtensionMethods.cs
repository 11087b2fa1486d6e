/*
 * Shortcuts that wrap a pin name and an order, which defaults to 0, into a PropertyMetadata and
 * forward it to the factory's metadata-based overloads.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public static class IDataPinFactoryExtensionMethods
    {
        public static IDataSink<T> CreateDataSink<T>(this IDataPinFactory pinFactory, string name, T defaultValue, int order = 0)
        {
            // Only this overload passes a default value through; the others leave the initial
            // value to the factory.
            return pinFactory.CreateDataSink<T>(new PropertyMetadata(name, order), defaultValue);
        }

        public static IDataSink<T> CreateDataSink<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSink<T>(new PropertyMetadata(name, order));
        }

        public static IDataSource<T> CreateDataSource<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSource<T>(new PropertyMetadata(name, order));
        }

        public static IDataCollector<T> CreateDataSinkCollector<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSinkCollector<T>(new PropertyMetadata(name, order));
        }
    }
}
