/*
 * Publishes the OutputWindowCollector given at construction on an event-source pin named "State",
 * so camera controller nodes connected to that pin can take input from the output windows it
 * collects.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Input;

namespace SeldaVik.Nodes.DX11.Forms.SceneGraph.Controllers
{
    [SceneGraphNode(Name = "FocusedControl", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.focusedcontrol", Header="State")]
    public class FocusedControlNode : ISceneGraphNodeInstance
    {
        /// <summary>
        /// The constructor throws on null and the field is readonly, so the pin is always handed a
        /// real collector.
        /// </summary>
        private readonly OutputWindowCollector outputWindowCollector;
        private ISceneGraphNodeContainer container;
        private IEventSourcePin<OutputWindowCollector> sourcePin;

        public FocusedControlNode(OutputWindowCollector outputWindowCollector)
        {
            if (outputWindowCollector == null)
                throw new ArgumentNullException("outputWindowCollector");
            this.outputWindowCollector = outputWindowCollector;
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            // The pin can only be created once the container is assigned, so the collector is
            // published here and not in the constructor.
            sourcePin = container.PinFactory.CreateEventSource<OutputWindowCollector>("State");
            sourcePin.SetState(outputWindowCollector);
        }

        public void Dispose()
        {

        }
    }
}
