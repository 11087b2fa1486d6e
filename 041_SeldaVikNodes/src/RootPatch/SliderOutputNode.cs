/*
 * Declares a slider control for a root patch on Windows desktop: it takes an IControlContainer on
 * its control event sink and holds layout and color parameters. Evaluate does no work, so the
 * parameters only carry values for whatever reads them.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(AlwaysRun = true, Author = "patchauthor", Category = "Slider", Name = "Controls", SystemName = "flt.library.root.outputs.slideritem")]
    [PlatformTarget(Runtime.PlatformTargets.WindowsDesktop)]
    public class SliderOutputNode : IRootNodeInstance
    {
        private IRootNodeContainer container;
        private IEventSinkPin<IControlContainer> control;
        INodeParameter<int> x;
        INodeParameter<int> y;
        INodeParameter<int> width;
        INodeParameter<int> height;
        INodeParameter<SharpDX.Color4> backColor;
        INodeParameter<SharpDX.Color4> foreColor;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Its IControlContainer type matches the control event source of the main output node,
            // so the two can be linked.
            control = container.PinFactory.CreateEventSink<IControlContainer>("control");

            x = container.CreateParameter("X",0);
            y = container.CreateParameter("Y",0);
            // The defaults describe a 100 by 100 area at position 0,0.
            width = container.CreateParameter("Width",100);
            height = container.CreateParameter("Height",100);
            foreColor = container.CreateParameter<SharpDX.Color4>("Fore Color",SharpDX.Color.Blue);
            backColor = container.CreateParameter("Back Color",SharpDX.Color4.White);
            
        }

        public void Evaluate()
        {
        }
    }
}
