/*
 * Declares how pins are created for automaton nodes. The generic methods make typed sources, sinks
 * and sink collectors. The Type-taking methods create pin instances when the data type is known
 * only at run time.
 */
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public interface IAutomatonPinFactory : IPinFactory
    {
        IDataSource<T> CreateSource<T>(string name, int defaultOrder = 0);

        IDataSink<T> CreateSink<T>(string name, int defaultOrder = 0);

        IDataCollector<T> CreateSinkCollector<T>(string name, int defaultOrder = 0);

        IDataSourcePinInstance CreateDataSource(System.Type type, string name, int defaultOrder = 0);

        IDataSinkPinInstance CreateDataSink(System.Type type, string name, int defaultOrder = 0);
    }
}
