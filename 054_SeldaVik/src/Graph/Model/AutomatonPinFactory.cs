/*
 * Creates data pins for automaton nodes by passing a concrete generic pin type and a direction to
 * the base CreatePin, always with true as the last argument. The non-generic CreateDataSource and
 * CreateDataSink find a generic method by name through reflection, close it over a runtime type
 * and invoke it.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class AutomatonPinFactory : DynamicPinFactory, IAutomatonPinFactory
    {

		public IDataSource<T> CreateSource<T>(string name, int defaultOrder = 0)
		{
			return CreatePin<Graph.Interface.GenericDataSourcePin<T>>(name, PinDirection.Source, defaultOrder, true);
		}

		public IDataSink<T> CreateSink<T>(string name, int defaultOrder = 0)
		{
			return CreatePin<Graph.Interface.GenericDataSinkPin<T>>(name, PinDirection.Sink, defaultOrder, true);
		}

		public IDataCollector<T> CreateSinkCollector<T>(string name, int defaultOrder = 0)
		{
			return CreatePin<Graph.Interface.GenericSinkCollectorPin<T>>(name, PinDirection.Sink, defaultOrder, true);
		}

		public IDataSourcePinInstance CreateDataSource(System.Type type, string name, int defaultOrder = 0)
		{
			// Takes the first public method whose name starts with "CreateSource" and closes it
			// over the given type; for example, typeof(int) gives CreateSource<int>. The "as" cast
			// returns null if the result is not a source pin instance.
			var meth = this.GetType().GetMethods().Where(m=>m.Name.StartsWith("CreateSource")).First();
			meth = meth.MakeGenericMethod(type);
			var result = meth.Invoke(this, new object[]{name, defaultOrder});
			return result as Runtime.Graph.IDataSourcePinInstance;
		}

		public IDataSinkPinInstance CreateDataSink(System.Type type, string name, int defaultOrder = 0)
		{
			// Selection is by name prefix only, so any public method whose name begins with
			// "CreateSink" can be the one taken by First.
			var meth = this.GetType().GetMethods().Where(m=>m.Name.StartsWith("CreateSink")).First();
			meth = meth.MakeGenericMethod(type);
			var result = meth.Invoke(this, new object[]{name, defaultOrder});
			return result as Runtime.Graph.IDataSinkPinInstance;
		}
	}
}
