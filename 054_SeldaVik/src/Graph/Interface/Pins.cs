/*
 * Provides the base classes for single-connection data pins. A sink pin reads through a swappable
 * provider. That provider is a user-editable value while the pin is unconnected, a direct or
 * converting reader of the source while connected, and a fallback chosen on disconnect. An
 * appended external controller overrides all of these. The sink also tracks whether its
 * unconnected value differs from its default and whether it changed since SaveValue last ran. The
 * source base stores a plain value and counts its connections.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Reflection;

namespace SeldaVik.Graph.Interface
{
    public abstract class AbstractGenericSinkPin<T> : IDataSink<T>, IDataSinkPinInstance, ITypeConvertible, IRenameable, IUserModified, IChangedChecker
    {
        private string name;
        protected IDataPinInstance source;
        private ITypeConverter converter;
        /// <summary>
        /// When set, Value returns this source's value and ignores the provider, whether or not the
        /// pin is connected.
        /// </summary>
        private IDataSource<T> externalControllerSource = null;
        private Func<T, T, bool> compareDelegate;

        public void AppendController(IDataSource<T> dataSource)
        {
            externalControllerSource = dataSource;
        }

        public void RemoveController()
        {
            externalControllerSource = null;
        }

        /// <summary>
        /// The constructor replaces this with the user value provider, so an unconnected pin reads
        /// default(T) until SetDefault or SetUserValue runs.
        /// </summary>
        protected ISinkDataProvider<T> provider = new NullValueProvider<T>();
        DefaultValueProvided<T> defaultValueProvider = new DefaultValueProvided<T>(default(T));
        UserValueProvided<T> userValueProvider = new UserValueProvided<T>(default(T));
        /// <summary>
        /// The first SaveValue creates this, and IsChanged compares the current value against it.
        /// </summary>
        UserValueProvided<T> lastFrameValue = null;

        /// <summary>
        /// Stays true until the first SaveValue, so IsChanged reports a change on every read before
        /// that.
        /// </summary>
        bool first = true;

        public AbstractGenericSinkPin()
        {
            provider = userValueProvider;
        }

        public IDataSource<T> UserEditableSource => userValueProvider;

        public abstract bool CanConnect(IDataPinInstance otherpin, bool replace);

        public object Tag { get; set; }

        public event EventHandler Renamed;
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    Renamed?.Invoke(this, new EventArgs());
                }
            }
        }

        public ITypeConverter GetConverter(object instance)
        {
            return converter;
        }

        public void Connect(IDataPinInstance otherpin)
        {
            // A pin must be disconnected before it takes a new source, even when CanConnect
            // allowed a replacement.
            if (IsConnected) throw new InvalidOperationException("This pin is already connected");
            source = otherpin;
            // A source of the same T is read directly with no converter, so GetConverter returns
            // null for such a connection. Any other source is read through a converter from the
            // registry.
            if (otherpin is IDataSource<T>)
            {
                provider = new SameDataValueProvider<T>((IDataSource<T>)otherpin);
                converter = null;
            }
            else
            {
                converter = TypeConverterRegistry.Registry.GetConverter(otherpin.DataType, typeof(T));
                provider = new ConverterValueProvider<T>((IDataSourcePinInstance)otherpin, converter);
            }
            Connected?.Invoke(this, new EventArgs());
        }

        public void Disconnect(IDataPinInstance otherpin)
        {
            if (source != null)
            {
                // Class and interface types fall back to the default value. Value types keep the
                // last value they received, copied into the user value, and fall back to a null
                // provider if reading that value throws.
                if (typeof(T).IsClassOrInterface())
                {
                    if (defaultValueProvider != null)
                    {
                        provider = defaultValueProvider;
                    }
                    else
                    {
                        provider = new NullValueProvider<T>();
                    }
                }
                else
                {
                    try
                    {
                        userValueProvider.Value = provider.Value;
                        provider = userValueProvider;
                    }
                    catch
                    {
                        provider = new NullValueProvider<T>();
                    }
                }
            }
            // A converter that implements IDisposable is disposed before it is dropped.
            if (converter != null)
            {
                if (converter is IDisposable)
                {
                    var conv = (converter as IDisposable);
                    conv.Dispose();
                }
                converter = null;
            }
            source = null;
            Disconnected?.Invoke(this, new EventArgs());
        }

        public PinDirection Direction => PinDirection.Sink;

        public virtual T Value
        {
            get { 
                return externalControllerSource != null ? externalControllerSource.Value : provider.Value;
            }
        }

        public void SetDefault(T value)
        {
            defaultValueProvider = new DefaultValueProvided<T>(value);
            // Value types are copied into the user value. A cloneable reference type gets a clone,
            // so the user value and the default are separate objects. Any other reference type
            // leaves the user value as it was.
            if (typeof(T).IsValueType_FixUWP())
            {
                userValueProvider.Value = defaultValueProvider.Value;
            }
            else if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
            {
                if (defaultValueProvider.Value != null)
                {
                    var newobj = ((ICloneable)defaultValueProvider.Value).Clone();
                    userValueProvider.Value = (T)newobj;
                }
            }

            // Only an unconnected pin switches to the user value; a connected pin keeps reading
            // its source.
            if (!IsConnected)
            {
                provider = userValueProvider;
            }
        }

        public void SetUserValue(object rawValue)
        {
            // The cast throws if rawValue is not a T.
            userValueProvider.Value = (T)rawValue;
        }

        public object RawValue
        {
            get { return Value; }
        }

        public bool IsConnected
        {
            get
            {
                return source != null;
            }
        }

        public Type DataType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Returns an undo action that restores the user value that was in place before the reset.
        /// </summary>
        public Action ResetUserData()
        {
            var oldValue = userValueProvider.Value;
            userValueProvider.Value = defaultValueProvider.Value;
            // The lambda captures the user value that the reset replaced.
            return () => userValueProvider.Value = oldValue;
        }

        private Func<T, T, bool> CompareDelegate
        {
            get
            {
                if (compareDelegate == null)
                {
                    // Binds SpreadUtilities.CompareValue to the first generic argument of T, for
                    // example int for Spread<int>. This getter is reached only for Spread<> types.
                    compareDelegate = (Func<T, T, bool>)Delegate.CreateDelegate(typeof(Func<T, T, bool>), typeof(SpreadUtilities).GetMethod("CompareValue",
                        BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(typeof(T).GetGenericArguments()[0]));
                }
                return compareDelegate;
            }
        }

        public bool IsModified
        {
            get
            {
                // A connected pin never counts as modified. For value types and Spread<> the
                // current value is compared with the default, and every other reference type
                // reports false.
                if (IsConnected) return false;
                if (typeof(T).IsValueType_FixUWP())
                {
                    return !provider.Value.Equals(defaultValueProvider.Value);
                }
                else if (typeof(T).IsGenericType && (typeof(T).GetGenericTypeDefinition() == typeof(Spread<>)))
                {
                    return !CompareDelegate(provider.Value, defaultValueProvider.Value);
                }
                return false;
            }
        }

        public void SaveValue()
        {
            first = false;
            if (lastFrameValue == null)
            {
                // Records the provider's value, bypassing any external controller, as the baseline
                // for IsChanged.
                lastFrameValue = new UserValueProvided<T>(provider.Value);
            }
            else
            {
                lastFrameValue.Value = provider.Value;
            }
        }

        public bool IsChanged
        {
            get
            {
                if (first) return true;
                if (typeof(T).IsValueType_FixUWP())
                {
                    return !provider.Value.Equals(lastFrameValue.Value);
                }
                else if (typeof(T).IsGenericType && (typeof(T).GetGenericTypeDefinition() == typeof(Spread<>)))
                {
                    return !CompareDelegate(provider.Value, lastFrameValue.Value);
                }
                // Reference types other than Spread<> always report a change.
                return true;
            }
        }
    }

    public abstract class AbstractGenericSourcePin<T> : IDataSource<T>, IDataSourcePinInstance, IRenameable
    {
        private string name;
        /// <summary>
        /// Connect and Disconnect raise and lower this count, and IsConnected is true while it is
        /// above zero, so one source can be counted against several sinks.
        /// </summary>
        private int connectioncount;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    Renamed?.Invoke(this, new EventArgs());
                }
            }
        }

        public event EventHandler Renamed;

        public abstract bool CanConnect(IDataPinInstance otherpin, bool replace);

        public void Connect(IDataPinInstance otherpin)
        {

            connectioncount++;
        }

        public void Disconnect(IDataPinInstance otherpin)
        {

            connectioncount--;
        }

        public PinDirection Direction => PinDirection.Source;

        /// <summary>
        /// Holds the value that sinks read; nothing here notifies them when it changes.
        /// </summary>
        public T Value { get; set; }

        public object RawValue
        {
            get
            {
                return Value;
            }
            set
            {
                Value = (T)value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return connectioncount > 0;
            }
        }

        public Type DataType
        {
            get { return typeof(T); }
        }

        public object Tag { get; set; }
    }
}
