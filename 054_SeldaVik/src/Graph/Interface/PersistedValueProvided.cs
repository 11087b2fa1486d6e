using System.Linq;

namespace SeldaVik.Graph.Interface
{
    using API;

    /// <summary>
    /// This class provides an initial value loaded from serialization to a new value.
    /// </summary>
    public class PersistedValueProvided<T> : ISinkDataProvider<T>
    {
        private readonly T value;

        public PersistedValueProvided(T value)
        {
            this.value = value;
        }

        public T Value { get { return value; } }
    }
}
