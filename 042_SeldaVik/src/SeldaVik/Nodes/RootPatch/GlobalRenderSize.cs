/*
 * Defines two root-patch nodes: one publishes a shared render-size suggestion, the other outputs a
 * viewport rectangle. GlobalRenderSizeNode creates its suggestion once, places it on an
 * event-source pin, and updates that same object's Size whenever Width or Height changes. Because
 * of this, holders of the pinned object see the new size without the pin state being set again,
 * and its Evaluate does nothing. ViewportNode rebuilds a ViewportF from its four parameters on
 * each Evaluate.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Mathematics.Interop;
using System;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "GlobalRenderSize", Category = "Outputs", AlwaysRun = false,
           SystemName = "flt.root.dx11.globalsize",
           Help = "Allows to specify a render size for targets, which can be sent to scenes so it can be used as default.")]

    public class GlobalRenderSizeNode : IRootNodeInstance, IDisposable
    {
        INodeParameter<int> width;
        INodeParameter<int> height;

        public void AssignContainer(IRootNodeContainer container)
        {
            // The initial 1024x768 matches the parameter defaults, so the suggestion agrees with
            // Width and Height before any change; it must exist before the pin state is set.
            renderSize = new SingleRenderSizeSuggestion(new SharpDX.Size2(1024, 768));
            width = container.CreateParameter("Width", 1024);
            height = container.CreateParameter("Height", 768);

            width.ValueChanged += sizeChanged;
            height.ValueChanged += sizeChanged;

            renderSizePin = container.PinFactory.CreateEventSource<IRenderSizeSuggestion>("Render Size");
            renderSizePin.SetState((IRenderSizeSuggestion)renderSize);

        }

        /// <summary>
        /// Changes the existing object in place rather than replacing it; for example, Width 1920
        /// with Height 768 gives Size2(1920, 768).
        /// </summary>
        private void sizeChanged(object sender, EventArgs e)
        {
            renderSize.Size = new Size2(width.Value, height.Value);
        }

        public void Evaluate()
        {
         
        }

        SingleRenderSizeSuggestion renderSize;
        IEventSourcePin<IRenderSizeSuggestion> renderSizePin;

        public void Dispose()
        {
            // Removes the handlers added in AssignContainer; nothing else is released.
            width.ValueChanged -= sizeChanged;
            height.ValueChanged -= sizeChanged;
        }
    }

    [RootPatchNode(Name = "Viewport", Category = "2d", SystemName = "flt.root.dx11.viewport", Author = "daldetro", AlwaysRun = false,
        Help = "Creates a viewport in order to limit render space for nodes that accept it")]
    public class ViewportNode : IRootNodeInstance
    {
        INodeParameter<float> top;
        INodeParameter<float> left;
        INodeParameter<float> width;
        INodeParameter<float> height;

        IDataSource<ViewportF> output;

        public void AssignContainer(IRootNodeContainer container)
        {
            top = container.CreateParameter<float>("Top", 0);
            left = container.CreateParameter<float>("Left", 0);

            width = container.CreateParameter<float>("Width", 400);
            height = container.CreateParameter<float>("Height", 300);

            output = container.PinFactory.CreateDataSource<ViewportF>(new PropertyMetadata("Output"));
        }

        public void Evaluate()
        {
            // ViewportF takes x, y, width and height, so Left becomes x and Top becomes y; the
            // defaults give a 400x300 rectangle at 0,0.
            output.Value = new ViewportF(left.Value, top.Value, width.Value, height.Value);
        }
    }
}
