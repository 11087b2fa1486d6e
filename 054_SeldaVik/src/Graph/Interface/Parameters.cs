/*
 * Two small value providers for sink pins. The first holds a settable value of its own and also
 * acts as a data source with an empty name. The second reads its pin's Value again on every
 * access.
 */
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Graph.Interface
{
    public class UserValueProvided<T> : ISinkDataProvider<T>, IDataSource<T>
    {
        private T value;

        public UserValueProvided(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public string Name => "";
    }

    public class SameDataValueProvider<T> : ISinkDataProvider<T>
    {
        private readonly IDataSource<T> pin;

        public SameDataValueProvider(IDataSource<T> pin)
        {
            this.pin = pin;
        }

        public T Value
        {
            get
            {
                return pin.Value;
            }
        }
    }
}
