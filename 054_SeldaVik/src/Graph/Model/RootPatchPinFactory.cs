/*
 * Pin factory for nodes in a RootPatch. Each Create method makes a pin instance, wraps it in a
 * DataPin or EventPin, stores it in inputs or outputs and adds it to the bound Node. Data sinks,
 * sources and collectors get a name made unique in their list by a numeric suffix, and sinks and
 * sources can be reused during a bulk update; event pins keep the given name and are always new.
 * Data sinks, collectors and event sources go to inputs; data sources, event sinks and event
 * collectors go to outputs. SetNode must come first, since every Create method and DeletePin use
 * the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class RootPatchPinFactory : IRootPatchPinFactory
    {
        List<Pin> inputs = new List<Pin>();
        List<Pin> outputs = new List<Pin>();

        private Node node;

        public Node Node { get { return node; } }

        public void SetNode(Node node)
        {
            this.node = node;
        }

        /// <summary>
        /// Returns the first pin in outputs with this name, of any kind, or null. Event sink and
        /// collector names therefore also count as taken for data sources.
        /// </summary>
        Pin CheckSource(string name)
        {
            {
                foreach (var pin in outputs)
                {
                    if (pin.Name == name)
                    {
                        return pin;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The same search over inputs, where event source names also count as taken.
        /// </summary>
        Pin CheckSink(string name)
        {
            {
                foreach (var pin in inputs)
                {
                    if (pin.Name == name)
                    {
                        return pin;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns name unchanged if it is free, and otherwise appends the smallest free counter
        /// from 1 upward. For example, with "Value" and "Value1" taken, "Value" becomes "Value2".
        /// Only inputs are checked, so a sink may share a name with a source.
        /// </summary>
        string GetSafeSinkName(string name)
        {
            var pin = CheckSink(name);
            if (pin != null)
            {
                var i = 1;
                var hit = false;
                var newName = name + i;
                while (!hit)
                {
                    var p = CheckSink(newName);
                    if (p != null)
                    {
                        i++;
                        newName = name + i;
                    }
                    else
                    {
                        hit = true;
                    }
                }
                return newName;
            }
            return name;
        }
        /// <summary>
        /// The same scheme as GetSafeSinkName, checked against outputs.
        /// </summary>
        string GetSafeSourceName(string name)
        {
            var pin = CheckSource(name);
            if (pin != null)
            {
                var i = 1;
                var hit = false;
                var newName = name + i;
                while (!hit)
                {
                    var p = CheckSource(newName);
                    if (p != null)
                    {
                        i++;
                        newName = name + i;
                    }
                    else
                    {
                        hit = true;
                    }
                }
                return newName;
            }
            return name;
        }

        /// <summary>
        /// Finds the wrapper for an instance by reference, inputs before outputs; null if neither
        /// list holds it.
        /// </summary>
        public SeldaVik.Runtime.Graph.IPin GetPin(IPinInstance instance)
        {
            foreach (var pin in inputs)
            {
                if (pin.RawInstance == instance)
                {
                    return pin;
                }
            }
            foreach (var pin in outputs)
            {
                if (pin.RawInstance == instance)
                {
                    return pin;
                }
            }
            return null;
        }


        /// <summary>
        /// If several wrappers hold the instance, the last match in each list is removed. An
        /// unknown instance changes nothing.
        /// </summary>
        public void DeletePin(IPinInstance pin)
        {
            Pin pinToDelete = null;
            foreach (var p in inputs)
            {
                if (p.RawInstance == pin)
                {
                    pinToDelete = p;
                }
            }

            if (pinToDelete != null)
            {
                inputs.Remove(pinToDelete);
                Node.RemovePin(CommandSource.Runtime, pinToDelete);
            }

            pinToDelete = null;
            foreach (var p in outputs)
            {
                if (p.RawInstance == pin)
                {
                    pinToDelete = p;
                }
            }

            if (pinToDelete != null)
            {
                outputs.Remove(pinToDelete);
                Node.RemovePin(CommandSource.Runtime, pinToDelete);
            }
        }


        public IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata)
        {
            // During a bulk update, an existing source of this type and requested name is returned
            // as it is, keeping its order and metadata. Otherwise a new one is built.
            var pin = UpdatePin<DataSourcePin<T>>(metadata.Name, PinDirection.Source);
            if (pin == null)
            {
                var dataPin = new DataSourcePin<T>();
                // Gets a numeric suffix if another output already uses the name.
                dataPin.Name = GetSafeSourceName(metadata.Name);
                var p = new DataPin(node, 0, 0, dataPin, true, metadata);
                p.Order = metadata.Order;
                pin = dataPin;
                this.outputs.Add(p);
                node.AddPin(p);
                // Recorded so that a bulk update in progress keeps this pin.
                this.currentlist.Add(p);
            }

            return pin;
        }
        /// <summary>
        /// pin must be an IPinInstance, or the cast throws; null is skipped. The order is set on
        /// the wrapper that GetPin finds.
        /// </summary>
        public void SetOrder(object pin, int order)
        {
            var ipin = (IPinInstance)pin;
            if (ipin != null)
            {
                var p = GetPin(ipin);
                p.Order = order;
            }
        }
        public IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata)
        {
            var pin = UpdatePin<DataSinkPin<T>>(metadata.Name, PinDirection.Sink);
            if (pin == null)
            {
                var dataPin = new DataSinkPin<T>();
                dataPin.Name = GetSafeSinkName(metadata.Name);
                var p = new DataPin(node, 0, 0, dataPin, true, metadata);
                p.Order = metadata.Order;
                pin = dataPin;
                inputs.Add(p);
                node.AddPin(p);
                this.currentlist.Add(p);
            }

            return pin;
        }
        public IDataSink<T> CreateDataSinkWithDefault<T>(PropertyMetadata metadata, T defaultValue)
        {
            var pin = UpdatePin<DataSinkPin<T>>(metadata.Name, PinDirection.Sink);
            if (pin == null)
            {
                var dataPin = new DataSinkPin<T>();
                dataPin.Name = GetSafeSinkName(metadata.Name);
                // The default is set before the instance is wrapped. A pin reused through
                // UpdatePin keeps its earlier default.
                dataPin.SetDefault(defaultValue);
                var p = new DataPin(node, 0, 0, dataPin, true, metadata);
                p.Order = metadata.Order;
                pin = dataPin;
                inputs.Add(p);
                node.AddPin(p);
                this.currentlist.Add(p);
            }

            return pin;
        }
        /// <summary>
        /// Skips UpdatePin, so each call adds a new collector. Adding it to currentlist keeps it
        /// through a bulk update that is in progress.
        /// </summary>
        public IDataCollector<T> CreateSinkCollector<T>(PropertyMetadata metadata)
        {
            var pin = new GenericSinkCollectorPin<T>();
            pin.Name = GetSafeSinkName(metadata.Name);
            var p = new DataPin(node, 0, 0, pin, true, metadata);
            p.Order = metadata.Order;
            inputs.Add(p);
            node.AddPin(p);
            this.currentlist.Add(p);
            return pin;
        }
        /// <summary>
        /// Event pins skip UpdatePin and name checks. Each call adds a new pin under exactly this
        /// name, and none is put in currentlist.
        /// </summary>
        public IEventSinkPin<T> CreateEventSink<T>(string name)
        {
            var pin = new EventSinkPin<T>();
            pin.Name = name;
            var p = new EventPin(node, 0, 0, pin, false, true);
            outputs.Add(p);
            node.AddPin(p);
            return pin;
        }
        public IEventCollectorPin CreateEventCollector(string name)
        {
            var pin = new EventCollectorPin();
            pin.Name = name;
            var p = new EventPin(node, 0, 0, pin, true, true);
            outputs.Add(p);
            node.AddPin(p);
            return pin;
        }
        public IEventSourcePin<T> CreateEventSource<T>(string name)
        {
            var pin = new EventSourcePin<T>();
            pin.Name = name;
            var p = new EventPin(node, 0, 0, pin, false, true);
            inputs.Add(p);
            node.AddPin(p);
            return pin;
        }

        private bool bulkupdate = false;
        /// <summary>
        /// Bulk update: Begin clears the set of kept pins, Create calls made before End reuse
        /// matching pins, and End deletes every data pin that was not requested again.
        /// </summary>
        public void BeginBulkUpdate()
        {
            currentlist.Clear();
            bulkupdate = true;
        }
        public void EndBulkUpdate()
        {
            this.bulkupdate = false;
            // Copied to a separate list, because DeletePin removes from inputs and outputs, which
            // cannot change under a running foreach. For example, with sinks A and B, after Begin
            // only A is requested, so End deletes B.
            var pinstodelete = new List<DataPin>();
            // Only data pins are pruned: the event Create methods reuse no pin, so event pins are
            // never recorded in currentlist.
            foreach (var pin in inputs.OfType<DataPin>())
            {
                pinstodelete.Add(pin);
            }
            foreach (var pin in outputs.OfType<DataPin>())
            {
                pinstodelete.Add(pin);
            }
            foreach (var pin in pinstodelete)
            {
                if (!currentlist.Contains(pin))
                {
                    DeletePin(pin.Instance);
                }
            }
        }

        /// <summary>
        /// Create calls add to it even outside a bulk update, and BeginBulkUpdate clears it.
        /// </summary>
        List<IPin> currentlist = new List<IPin>();

        /// <summary>
        /// Returns the first pin with this name and direction, inputs before outputs, or null.
        /// </summary>
        private IPin FindPin(string name, PinDirection direction)
        {
            foreach (var pin in inputs)
            {
                if (pin.Name == name && pin.Direction == direction)
                {
                    return pin;
                }
            }
            foreach (var pin in outputs)
            {
                if (pin.Name == name && pin.Direction == direction)
                {
                    return pin;
                }
            }
            return null;
        }

        /// <summary>
        /// Outside a bulk update this always returns default, so every Create call builds a new
        /// pin. Only pins of the given direction are matched, as an input may share its name with
        /// an output. If a pin has a matching name but a different type, it is deleted and the
        /// caller creates it again.
        /// </summary>
        private T UpdatePin<T>(string name, PinDirection direction) where T : IPinInstance
        {
            if (bulkupdate)
            {
                var pin = FindPin(name, direction);
                if (pin == null)
                {
                    return default(T);
                }
                else
                {
                    // FindPin already matched the direction, so here only the type test can fail.
                    if ((pin.RawInstance is T) && pin.Direction == direction)
                    {
                        currentlist.Add(pin);
                        return (T)pin.RawInstance;
                    }
                    else
                    {
                        DeletePin(pin.RawInstance);
                        return default(T);
                    }
                }
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// True when inputs holds a wrapper for this exact instance, compared by reference. Outputs
        /// are not checked.
        /// </summary>
        public bool FindInputPin(IPinInstance instance)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].RawInstance == instance)
                    return true;
            }
            return false;
        }
    }
}
