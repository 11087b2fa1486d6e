using System.Linq;
using System.Reflection;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public static class EventPinFactoryExtensions
    {
        /// <summary>
        /// Creates an event sink and binds it to an instance property
        /// </summary>
        /// <typeparam name="TProperty">The type of the event</typeparam>
        /// <param name="pinFactory">The pin factory to create a new event sink from</param>
        /// <param name="instance">The instance to set the event delegate as a property</param>
        /// <param name="propertyInfo">The property info of the instance.</param>
        public static void AttachEventSinkProperty<TProperty>(this IEventPinFactory pinFactory, object instance, PropertyInfo propertyInfo)
            where TProperty : class
        {
            // The setter is bound to this instance once.
            var setter = propertyInfo.BuildSetter<TProperty>(instance);

            var eventpin = pinFactory.CreateEventSink<TProperty>(propertyInfo.PropertyName());
            // Connect assigns the delegate to the property, and disconnect clears it to null.
            eventpin.OnConnect += (TProperty prop) =>
            {
                setter(prop);
            };
            eventpin.OnDisconnect += (TProperty prop) =>
            {
                setter(null);
            };
        }

        /// <summary>
        /// Creates an event source and binds it to an instance property
        /// </summary>
        /// <typeparam name="TProperty">The type of the event</typeparam>
        /// <param name="pinFactory">The pin factory to create a new event source from</param>
        /// <param name="instance">The instance to set the event delegate as a property</param>
        /// <param name="propertyInfo">The property info of the instance.</param>
        public static void AttachEventSourceProperty<TProperty>(this IEventPinFactory pinFactory, object instance, PropertyInfo propertyInfo)
            where TProperty : class
        {
            var getter = propertyInfo.BuildGetter<TProperty>(instance);

            var eventpin = pinFactory.CreateEventSource<TProperty>(propertyInfo.PropertyName());
            // The property is read only once here, when the pin is created.
            eventpin.SetRawState(getter());
        }
    }
}
