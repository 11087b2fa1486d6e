/*
 * Supplies a sink value by running the source pin's raw value through the converter on every read,
 * with no caching. The result is cast to T, so a result of another type throws
 * InvalidCastException.
 */
using System;
using System.Text;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class ConverterValueProvider<T> : ISinkDataProvider<T>
    {
        private readonly IDataSourcePinInstance pin;
        private readonly ITypeConverter converter;

        public ConverterValueProvider(IDataSourcePinInstance pin, ITypeConverter converter)
        {
            this.pin = pin;
            this.converter = converter;
        }

        public T Value
        {
            get
            {
                return (T)converter.Convert(pin.RawValue);
            }
        }
    }
}
