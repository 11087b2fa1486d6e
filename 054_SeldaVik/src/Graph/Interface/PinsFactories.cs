/*
 * Concrete pins that add connection rules. A sink accepts a same-typed source directly, or any
 * source the converter registry can convert from. A source accepts a same-typed sink, or any sink
 * the registry can convert to.
 */
using SeldaVik.Runtime.Graph;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graph.Interface
{
    public class DataSinkPin<T> : AbstractGenericSinkPin<T>
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            // An occupied sink refuses unless replace is set. The caller must still call
            // Disconnect first, because Connect throws while the pin is connected.
            if (source != null && !replace)
            {
                return false;
            }
            var pin = otherpin as IDataSource<T>;
            if (otherpin.Direction == PinDirection.Sink) return false;

            if (pin != null)
            {
                return true;
            }
            return TypeConverterRegistry.Registry.CanConvert(otherpin.DataType, typeof(T));
        }
    }
    public class DataSourcePin<T> : AbstractGenericSourcePin<T>
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {

            var sink = otherpin as IDataSink<T>;
            if (sink != null)
            {
                return true;
            }
            if (otherpin.Direction == PinDirection.Source) return false;
            return TypeConverterRegistry.Registry.CanConvert(typeof(T), otherpin.DataType);
        }
    }
}
