/*
 * A sink pin that accepts only same-type source pins, with no conversion and no check on sources
 * already connected.
 */
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class GenericDataMultiSinkPin<T> : AbstractGenericSinkPin<T>
    {
        public override bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            return otherpin is GenericDataSourcePin<T>;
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
