/*
 * Wraps another automaton pin factory and forwards every pin creation and deletion to it, while
 * also keeping its own list of the source (output) pins it created. Sinks and collectors pass
 * straight through and are never recorded. DeletePin drops a pin from that list before the wrapped
 * factory deletes it. Bulk update calls reach the wrapped factory through a cast to the API pin
 * factory interface, so that factory must implement both.
 */
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Engine.Nodes.Automaton
{
    public class AutomatonOutputPinFactoryAdapter : IAutomatonPinFactory, SeldaVik.API.IPinFactory
    {
        private readonly IAutomatonPinFactory factory;
        /// <summary>
        /// Holds each source pin created through this adapter, in creation order, until DeletePin
        /// removes it.
        /// </summary>
        private List<IDataPinInstance> outputs = new List<IDataPinInstance>();

        public AutomatonOutputPinFactoryAdapter(IAutomatonPinFactory factory)
        {
            this.factory = factory;
        }

        public IDataSource<T> CreateSource<T>(string name, int defaultOrder = 0)
        {
            var result = factory.CreateSource<T>(name, defaultOrder);
            // The cast through object compiles for any T, but it throws at run time if the created
            // source is not an IDataPinInstance, after the wrapped factory has already made it.
            outputs.Add((IDataPinInstance)(object)result);
            return result;
        }

        public IDataSink<T> CreateSink<T>(string name, int defaultOrder = 0)
        {
            //just hide for outputs
            return factory.CreateSink<T>(name, defaultOrder);
        }

        public IDataCollector<T> CreateSinkCollector<T>(string name, int defaultOrder = 0)
        {
            return factory.CreateSinkCollector<T>(name, defaultOrder);
        }

        public IDataSourcePinInstance CreateDataSource(Type type, string name, int defaultOrder = 0)
        {
            var result = factory.CreateDataSource(type, name, defaultOrder);
            outputs.Add((IDataPinInstance)result);
            return result;
        }

        public IDataSinkPinInstance CreateDataSink(Type type, string name, int defaultOrder = 0)
        {
            //just hide for outputs
            return factory.CreateDataSink(type, name, defaultOrder);
        }

        /// <summary>
        /// Throws InvalidCastException if the wrapped factory does not also implement the API pin
        /// factory.
        /// </summary>
        public void BeginBulkUpdate()
        {
            ((SeldaVik.API.IPinFactory)factory).BeginBulkUpdate();
        }

        public void EndBulkUpdate()
        {
            ((SeldaVik.API.IPinFactory)factory).EndBulkUpdate();
        }

        /// <summary>
        /// Drops the pin from the tracked outputs, then asks the wrapped factory to delete it.
        /// </summary>
        public void DeletePin(IPinInstance pin)
        {
            // A non-null pin that is not an IDataPinInstance makes the cast throw before the
            // wrapped factory sees it. A pin missing from the list, such as a sink, is simply
            // passed on.
            if(outputs.Contains((IDataPinInstance)(object)pin))
                outputs.Remove((IDataPinInstance)(object)pin);
            factory.DeletePin(pin);
        }
    }
}
