/*
 * Implements a sink pin that collects values from many data sources at once, in connection order.
 * Each connected source gets its own value provider. That provider reads the source directly when
 * the source already is an IDataSource<T>, and otherwise reads it through a converter from the
 * type converter registry. Value queries every provider in turn and returns one reused list.
 * SourceAttached and SourceDetaching let owners follow sources as they come and go.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graph.Interface
{
    public class GenericSinkCollectorPin<T> : IDataCollector<T>, IDataSinkPinInstance, ITypeConvertible, ISinkCollector
    {
        /// <summary>
        /// Holds null for sources that are read directly and the registry converter for all others.
        /// Disconnect uses it to dispose converters that implement IDisposable.
        /// </summary>
        Dictionary<IDataPinInstance, ITypeConverter> sourcesConverters = new Dictionary<IDataPinInstance, ITypeConverter>();
        List<IDataPinInstance> sources = new List<IDataPinInstance>();
        Dictionary<IDataPinInstance, ISinkDataProvider<T>> providers = new Dictionary<IDataPinInstance, ISinkDataProvider<T>>();
        /// <summary>
        /// Every read of Value clears and refills this list, so its contents change under a caller
        /// who keeps the returned list.
        /// </summary>
        List<T> values = new List<T>();

        public string Name { get; set; }

        public ITypeConverter GetConverter(object instance)
        {
            return sourcesConverters[(IDataPinInstance)instance];
        }

        public bool CanConnect(IDataPinInstance otherpin, bool replace)
        {
            // Refuses a source that is already in the list, which keeps the dictionaries keyed by
            // pin free of duplicates.
            if (sources.Contains(otherpin)) return false;
            var pin = otherpin as DataSourcePin<T>;
            if (otherpin.Direction == PinDirection.Sink) return false;

            if (pin != null)
            {
                return true;
            }
            return TypeConverterRegistry.Registry.CanConvert(otherpin.DataType, typeof(T));
        }

        public void Connect(IDataPinInstance otherpin)
        {
            sources.Add(otherpin);
            bool same = false;
            try
            {
                // The cast throws for a source that is not an IDataSource<T>, and the empty catch
                // sends that source down the converter path below.
                var sdv = (IDataSource<T>)otherpin;
                if (sdv != null)
                {
                    providers.Add(otherpin, new SameDataValueProvider<T>((IDataSource<T>)otherpin));
                    sourcesConverters.Add(otherpin, null);
                    same = true;
                }
            }
            catch
            {

            }
            if (!same)
            {
                var converter = TypeConverterRegistry.Registry.GetConverter(otherpin.DataType, typeof(T));
                providers.Add(otherpin, new ConverterValueProvider<T>((IDataSourcePinInstance)otherpin, converter));
                sourcesConverters.Add(otherpin, converter);
            }

            // Raised only after the provider is in place, so handlers can already read this
            // source's value.
            SourceAttached?.Invoke(this, new GenericEventArgs<object>(otherpin));
        }

        public void Disconnect(IDataPinInstance otherpin)
        {
            if (sources.Contains(otherpin))
            {
                // Raised while the source is still attached, so handlers can still read its value.
                SourceDetaching?.Invoke(this, new GenericEventArgs<object>(otherpin));
                sources.Remove(otherpin);
                var conv = sourcesConverters[otherpin];
                if (conv != null)
                {
                    if (conv is IDisposable)
                    {
                        var conv1 = (conv as IDisposable);
                        conv1.Dispose();
                    }
                }
                sourcesConverters.Remove(otherpin);
                providers.Remove(otherpin);
            }
        }

        public PinDirection Direction => PinDirection.Sink;

        public IReadOnlyList<T> Value
        {
            get
            {
                values.Clear();
                for (int i = 0; i < sources.Count; i++)
                {
                    values.Add(providers[sources[i]].Value);
                }
                return values;
            }
        }

        /// <summary>Raised after a data source has been attached</summary>
        public event EventHandler<GenericEventArgs<object>> SourceAttached;
        /// <summary>Raised before a data source is detached</summary>
        public event EventHandler<GenericEventArgs<object>> SourceDetaching;

        public IReadOnlyList<object> DataSources => sources;

        /// <summary>
        /// Matches the source by reference and returns default(T) for a pin that is not connected.
        /// </summary>
        public T GetItemFromSource(object other)
        {
            for (int i = 0; i < sources.Count; i++)
            {
                if (sources[i] == other)
                {
                    return providers[sources[i]].Value;
                }
            }
            return default(T);
        }

        /// <summary>
        /// SetUserValue and AppendController have empty bodies here, so the collector keeps no user
        /// value or controller of its own.
        /// </summary>
        public void SetUserValue(object rawValue)
        {

        }

        public void AppendController<T1>(IDataSource<T1> dataSource)
        {

        }

        public object RawValue
        {
            get
            {
                return Value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return sources.Count > 0;
            }
        }

        public Type DataType
        {
            get { return typeof(T); }
        }

        public object Tag { get; set; }
    }
}
