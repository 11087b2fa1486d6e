/*
 * A source pin that connects to sink pins of the same type, or to other sinks that the converter
 * registry can convert T into.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Core;
using System.Linq.Expressions;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class GenericDataSourcePin<T> : AbstractGenericSourcePin<T>
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            // Same-type sinks are accepted before any other check, including the direction test.
            if (otherpin is GenericDataSinkPin<T> || otherpin is GenericDataMultiSinkPin<T> || otherpin is GenericSinkCollectorPin<T> ) return true;

            if (otherpin.Direction == PinDirection.Source) return false;

            bool canConvert = TypeConverterRegistry.Registry.CanConvert(typeof(T), otherpin.DataType);
            return canConvert;

        }

        public string TypeName
        {
            get
            {
                return typeof(T).FullName;
            }
        }
    }
}
