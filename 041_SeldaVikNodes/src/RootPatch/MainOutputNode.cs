/*
 * Declares the main output of a root patch on Windows desktop: it exposes Clear and Clear Color
 * parameters and a Render Items sink, and publishes itself as an IControlContainer on its control
 * event source. Evaluate does no work.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(AlwaysRun = true, Author = "patchauthor", Category = "Outputs", Name = "MainOutput", SystemName = "flt.library.root.outputs.mainoutput")]
    [PlatformTarget(Runtime.PlatformTargets.WindowsDesktop)]
    public class MainOutputNode : IRootNodeInstance, IControlContainer
    {
        private API.INodeParameter<bool> clear;
        private API.INodeParameter<SharpDX.Color4> clearColor;
        private Core.IDataSink<RenderItem> renderItem;
        private IRootNodeContainer container;
        private Runtime.Graph.IEventSourcePin<IControlContainer> control;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            clear = container.CreateParameter("Clear", true);
            clearColor = container.CreateParameter<SharpDX.Color4>("Clear Color", SharpDX.Color.Black);
            renderItem = container.PinFactory.CreateDataSink<RenderItem>(new Runtime.Graph.PropertyMetadata("Render Items"));
            control = container.PinFactory.CreateEventSource<IControlContainer>("control");
            // Setting the state to this node lets whatever is linked to the control pin reach this
            // instance as its IControlContainer.
            control.SetState(this);
        }

        public void Evaluate()
        {
        }

        /// <summary>
        /// Private marker type for the Render Items sink; it has no members.
        /// </summary>
        class RenderItem
        { }
    }
}
