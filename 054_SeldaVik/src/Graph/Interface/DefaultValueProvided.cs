/*
 * Supplies a sink with a fixed value set at construction, which every read returns.
 */
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public class DefaultValueProvided<T> : ISinkDataProvider<T>
    {
        private readonly T value;

        public DefaultValueProvided(T value)
        {
            this.value = value;
        }

        public T Value { get { return value; } }


    }
}
