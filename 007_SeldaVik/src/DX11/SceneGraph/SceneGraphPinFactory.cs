/*
 * Creates and places the scene-graph pins of a node on top of DynamicPinFactory: a sub-object
 * source and sink, a render-object source and sink, named event source pins and one state event
 * pin. The sub-object and render-object pins are created on first request and cached, so later
 * calls return the same pin. BeginBulkUpdate adds any of these four pins that are already on the
 * node to currentlist after the base call. ReorderPins then places them on the node's edges from
 * its current size and sets their visibility.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core.Model;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphPinFactory : DynamicPinFactory, ISceneGraphPinFactory
    {
        EventPin eventpin;

        RenderObjectSourcePin rosource;
        RenderObjectSinkPin rosink;

        SubObjectSinkPin ossink;
        ISubObjectSourcePin ossource;

        private IEventMultiSinkPin statepin;

        /// <summary>
        /// Each call replaces statepin, but the event pin is built only on the first call, so it
        /// keeps wrapping the first pin passed in.
        /// </summary>
        public void SetStatePin(IEventMultiSinkPin pin)
        {
            this.statepin = pin;
            if (this.eventpin == null)
            {
                eventpin = new EventPin(this.Node, 5, 8, pin, false, true);
                this.Node.AddPin(eventpin);
            }            
        }

        public override void BeginBulkUpdate()
        {
            base.BeginBulkUpdate();
            // Looks the pins up by name on the node rather than through the cached fields, so pins
            // present on the node but not created by this instance are also listed.
            var osource = this.FindPin("SubObjectSource");
            if (osource != null)
                currentlist.Add(osource);

            var osink = this.FindPin("SubObjectSink");
            if (osink != null)
                currentlist.Add(osink);

            var rosourcep = this.FindPin("RenderObjectSource");
            if (rosourcep != null)
                currentlist.Add(rosourcep);

            var rosinkp = this.FindPin("RenderObjectSink");
            if (rosinkp != null)
                currentlist.Add(rosinkp);
        }

        /// <summary>
        /// The T of the first call fixes the pin's type; a later call with a different T throws
        /// InvalidCastException at the cast below.
        /// </summary>
        public SubObjectSourcePin<T> BindInterface<T>()
        {
            if (this.ossource == null)
                this.ossource = this.CreatePin<SubObjectSourcePin<T>>("SubObjectSource", PinDirection.Source, 0, false);

            return (SubObjectSourcePin<T>)this.ossource;
        }

        public SubObjectSinkPin CreateSubSink()
        {
            if (this.ossink == null)
                this.ossink = this.CreatePin<SubObjectSinkPin>("SubObjectSink", PinDirection.Sink, 0, false);

            return this.ossink;
        }

        /// <summary>
        /// A state the node hands to the state pins of the nodes linked to it, as a root patch
        /// node's event source does.
        /// </summary>
        public IEventSourcePin<T> CreateEventSource<T>(string name)
        {
            // Unlike the other pins, none of this is cached: each call adds a new pin to outputs
            // and to the node, even when the name repeats.
            var pin = new EventSourcePin<T>();
            pin.Name = name;
            var p = new EventPin(this.Node, 0, 0, pin, false, true);
            outputs.Add(p);
            this.Node.AddPin(p);
            return pin;
        }

        public RenderObjectSourcePin CreateRenderObjectSource()
        {
            if (this.rosource == null)
                this.rosource = this.CreatePin<RenderObjectSourcePin>("RenderObjectSource", PinDirection.Source, 0, true);

            return this.rosource;
        }

        public RenderObjectSinkPin CreateRenderObjectSink()
        {
            if (this.rosink == null)
                this.rosink = this.CreatePin<RenderObjectSinkPin>("RenderObjectSink", PinDirection.Sink, 0, true);

            return this.rosink;
        }

        public void ReorderPins()
        {
            // For a node 100 wide and 40 high, the sub-object source goes to (50, 3), the
            // sub-object sink to (50, 37), the render-object source to (3, 20) and the
            // render-object sink to (97, 20).
            var osource = this.FindPin("SubObjectSource");

            if (osource != null)
                ((Pin)osource).Move((int)this.Node.Width/2, 3);

            var osink = this.FindPin("SubObjectSink");

            if (osink != null)
            {
                ((Pin)osink).Move((int)this.Node.Width/2, (int)this.Node.Height - 3);

                // A sub-object sink found on the node but not created by this instance is hidden;
                // otherwise it shows only when HasAllowedObject is true.
                if (ossink == null)
                    osink.IsVisible = false;
                else
                    osink.IsVisible = ossink.HasAllowedObject;
            }

            var rosourcep = this.FindPin("RenderObjectSource");
            if (rosourcep != null)
                ((Pin)rosourcep).Move(3, (int)this.Node.Height/2);

            var rosinkp = this.FindPin("RenderObjectSink");
            if (rosinkp != null)
                ((Pin)rosinkp).Move((int)this.Node.Width - 3, (int)this.Node.Height / 2);

            // The event pin exists only after SetStatePin, so statepin is set whenever this line
            // runs.
            if (this.eventpin != null)
                this.eventpin.IsVisible = this.statepin.HasAllowedTypes;

            // Invalidated once, after all moves and visibility changes.
            this.Node.InvalidatePins();
        }

    }
}
