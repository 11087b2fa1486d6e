/*
 * Supplies a sink whose every read gives default(T), such as null or zero.
 */
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public class NullValueProvider<T> : ISinkDataProvider<T>
    {
        public T Value { get { return default(T); } }
    }
}
