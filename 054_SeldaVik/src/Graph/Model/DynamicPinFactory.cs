/*
 * Base class that keeps a node's dynamic data pins in input and output lists and mirrors each
 * change onto the bound Node. CreatePin either reuses a pin during a bulk update or builds a
 * DataPin, puts it in the list for its direction and adds it to the node; DeletePin takes it out
 * of both. Between BeginBulkUpdate and EndBulkUpdate, pins that are requested again are recorded
 * in currentlist, and EndBulkUpdate deletes every other listed pin. SetNode has to come before
 * pins are created or deleted, since both use the node. Subclasses override OnPinsUpdated, which
 * runs after each new pin, deletion, order change and bulk update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class DynamicPinFactory
    {
        protected List<IPin> inputs = new List<IPin>();
        protected List<IPin> outputs = new List<IPin>();

        private bool bulkupdate = false;
        /// <summary>
        /// Pins requested since the last BeginBulkUpdate. EndBulkUpdate keeps only these.
        /// </summary>
        protected List<IPin> currentlist = new List<IPin>();

        private Node node;

        protected virtual void OnPinsUpdated()
        {

        }

        public virtual void BeginBulkUpdate()
        {
            currentlist.Clear();
            bulkupdate = true;
        }
        public void EndBulkUpdate()
        {
            this.bulkupdate = false;
            // Both lists are copied first, because DeletePin removes from inputs and outputs, and
            // a list cannot change under a running foreach. For example, with pins A and B, Begin,
            // then a request for A only, then End: A stays and B is deleted.
            var pinstodelete = new List<DataPin>();
            foreach (var pin in inputs)
            {
                pinstodelete.Add((DataPin)pin);
            }
            foreach (var pin in outputs)
            {
                pinstodelete.Add((DataPin)pin);
            }
            foreach (var pin in pinstodelete)
            {
                if (!currentlist.Contains(pin))
                {
                    DeletePin(pin.Instance);
                }
            }
            // Runs even when nothing was deleted.
            OnPinsUpdated();
        }

        public Node Node { get { return node; } }

        public void SetNode(Node node)
        {
            this.node = node;
        }

        /// <summary>
        /// Returns the first pin with this name, inputs before outputs, whatever its direction;
        /// null if there is none.
        /// </summary>
        protected SeldaVik.Runtime.Graph.IPin FindPin(string name)
        {
            foreach (var pin in inputs)
            {
                if (pin.Name == name)
                {
                    return pin;
                }
            }
            foreach (var pin in outputs)
            {
                if (pin.Name == name)
                {
                    return pin;
                }
            }
            return null;
        }

        /// <summary>
        /// The event pin goes on the node only. It is never put in inputs or outputs, so FindPin,
        /// DeletePin and bulk updates do not see it. node must be a Node or the cast throws.
        /// </summary>
        protected IPin CreateEventPin(INode node, int x, int y, IEventPinInstance instance, bool collector, bool h)
        {
            var pin = new EventPin(node, x, y, instance, collector, h);
            var parent = (Node)node;
            parent.AddPin(pin);
            return pin;
        }
        

        /// <summary>
        /// Outside a bulk update it returns default, so each CreatePin builds a new pin. A
        /// same-named pin whose instance has the wrong type is deleted, and default is returned so
        /// the caller rebuilds it.
        /// </summary>
        private T UpdatePin<T>(string name, PinDirection direction) where T : IPinInstance
        {
            if (bulkupdate)
            {
                // An input and an output may share a name, so only pins of this direction match.
                var pin = inputs.Concat(outputs)
                    .FirstOrDefault(p => p.Name == name && p.Direction == direction);
                if (pin == null)
                {
                    return default(T);
                }
                else
                {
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

        protected IDataSource<TInstance> CreateDataSource<TInstance>(string name, int order)
        {
            return CreatePin<DataSourcePin<TInstance>>(name, PinDirection.Source, order);
            
        }

        protected IDataSink<TInstance> CreateDataSink<TInstance>(string name, int order)
        {
            return CreatePin<DataSinkPin<TInstance>>(name, PinDirection.Sink, order);

        }

        protected T CreatePin<T>(string name, PinDirection dir, int order, bool h = true) where T : IDataPinInstance, new()
        {
            var pin = UpdatePin<T>(name, dir);

            
            // The new pin's list comes from the instance's own Direction. dir only decides which
            // existing pin may be reused.
            if (pin == null)
            {
                pin = new T();
                pin.Name = name;
                var metadata = new PropertyMetadata(name, order);
                var p = new DataPin(node, 0, 0, pin, h, metadata);
                p.Order = order;
                // An order change re-runs OnPinsUpdated. DeletePin unsubscribes again.
                p.OrderChanged += OnOrderChanged;

                if (pin.Direction == PinDirection.Sink)
                {
                    inputs.Add(p);
                }
                else
                {
                    outputs.Add(p);
                }


                node.AddPin(p);
                // Recorded so that a bulk update in progress keeps this pin.
                this.currentlist.Add(p);
                OnPinsUpdated();
            }

            return pin;
        }

        private void OnOrderChanged(object sender, EventArgs e)
        {
            OnPinsUpdated();
        }

        /// <summary>
        /// Searches both lists. If several wrappers hold the same instance, the last match in each
        /// list is removed through Node.RemovePin as a runtime command. OnPinsUpdated runs even
        /// when nothing matched.
        /// </summary>
        public void DeletePin(IPinInstance pin)
        {
            DataPin pinToDelete = null;
            foreach (DataPin p in inputs)
            {
                if (p.Instance == pin)
                {
                    pinToDelete = p;
                }
            }

            if (pinToDelete != null)
            {
                pinToDelete.OrderChanged -= OnOrderChanged;
                inputs.Remove(pinToDelete);
                Node.RemovePin(CommandSource.Runtime, pinToDelete);
            }

            pinToDelete = null;
            foreach (DataPin p in outputs)
            {
                if (p.Instance == pin)
                {
                    pinToDelete = p;
                }
            }

            if (pinToDelete != null)
            {
                pinToDelete.OrderChanged -= OnOrderChanged;
                outputs.Remove(pinToDelete);
                Node.RemovePin(CommandSource.Runtime, pinToDelete);
            }

            OnPinsUpdated();
        }

    }
}
