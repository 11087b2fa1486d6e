/*
 * A sink pin that takes one source, either of type T or convertible to T.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Core;
using System.Linq.Expressions;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class GenericDataSinkPin<T> : AbstractGenericSinkPin<T>
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            // A pin already fed by a source refuses new ones unless replace is set.
            if (this.source != null && !replace) return false;

            var othersourcepin = otherpin as GenericDataSourcePin<T>;
            if (otherpin.Direction == PinDirection.Sink) return false;
            if (othersourcepin != null) return true;
            
            // Example: a float source into a double sink is allowed only if CanConvert(float,
            // double) is true.
            bool canConvert = TypeConverterRegistry.Registry.CanConvert(otherpin.DataType, typeof(T));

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
