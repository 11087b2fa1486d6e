/*
 * Defines four scene-graph nodes that pass render objects and camera state across a patch boundary
 * through pins made by an IRootPatchPinFactory. LayerOutputNode publishes itself on a "Layer" data
 * source. LayerInputNode reads a "Layer" data sink and forwards update, render and after-render
 * calls to whatever render object sits there. CameraEventNode publishes itself as an ICameraObject
 * on a "Camera" event source and stores the camera from the settings on each update.
 * CameraEventSinkNode reads an ICameraObject state while its container's state pin is connected,
 * and falls back to a default camera otherwise. Each pin-owning node creates its pin in
 * SetSubPinFactory and deletes it through that same factory in Dispose.
 */
using SeldaVik.Runtime.Graph;
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
	[SceneGraphNodeAttribute(Name = "LayerInput", Category = "Renderers", SystemName = "flt.dx11.sg.layerinput")]
    public class LayerInputNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>
    {
        /// <summary>
        /// Sink pin named "Layer" whose Value is the render object this node delegates to; it is
        /// null while nothing is connected, which is why every hook checks it.
        /// </summary>
        private GenericDataSinkPin<IRenderObject> rootoutput;

        /// <summary>
        /// Kept so Dispose can delete the pin through the factory that created it.
        /// </summary>
        private IRootPatchPinFactory rootfactory;

        protected override bool AllowControllers
        {
            get { return false; }
        }

        protected override void Initialized()
        {
            
        }
        /// <summary>
        /// Stores the factory, then creates the sink only on the first call, so calling this again
        /// keeps the existing pin instead of adding a second one.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            if (rootoutput == null)
            {
                rootoutput = rootfactory.CreateDataSink<IRenderObject>("Layer");
            }
        }

        /// <summary>
        /// Forwards after-render to the connected object, or does nothing when the sink is empty.
        /// </summary>
        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (rootoutput.Value != null)
            {
                rootoutput.Value.AfterRender(parent, settings);
            }
        }

        /// <summary>
        /// Passes this node's parent and settings through unchanged, so the connected object
        /// renders as if it stood at this point of the graph.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (rootoutput.Value != null)
            {
                rootoutput.Value.Render(parent, settings);
            }
        }

        /// <summary>
        /// Update is forwarded the same way as rendering, with the same null check.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (rootoutput.Value != null)
            {
                rootoutput.Value.Update(parent, settings);
            }
        }

        /// <summary>
        /// Base teardown runs first, then the pin is removed from the factory that made it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            rootfactory.DeletePin(rootoutput);
        }
    }

    [SceneGraphNodeAttribute(Name = "CameraSource", Category = "Events", SystemName = "flt.dx11.sg.cameraEventSource")]
    public class CameraEventNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>,ICameraObject
    {
        /// <summary>
        /// Event source whose state is this node, so whatever reads it gets this node's Camera
        /// property.
        /// </summary>
        private IEventSourcePin<ICameraObject> rootoutput;

        private IRootPatchPinFactory rootfactory;

        protected override bool NeedParent
        {
            get { return true; }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        protected override void Initialized()
        {

        }
        /// <summary>
        /// The pin is created only once, and SetState(this) hands over the node itself rather than
        /// a copy of its settings.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            if (rootoutput == null)
            {
                rootoutput = rootfactory.CreateEventSource<ICameraObject>("Camera");
                rootoutput.SetState(this);
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
           
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
           
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // Stores the camera from the incoming settings; before the first update, Camera
            // returns the default created with the field.
            this.settings = settings.Camera;
        }

        public override void Dispose()
        {
            base.Dispose();
            rootfactory.DeletePin(rootoutput);
        }

	    public CameraSettings Camera
	    {
	        get { return settings; }
	    }

        /// <summary>
        /// Default camera returned until OnUpdate first runs.
        /// </summary>
        private CameraSettings settings=new CameraSettings();
    }

	[SceneGraphNodeAttribute(Name = "CameraSink", Category = "Events", SystemName = "flt.dx11.sg.cameraEventSink")]
    public class CameraEventSinkNode : ISceneGraphNodeInstance, INodeInstance<ISceneGraphNodeContainer>, INodeInstance, IDisposable, ICameraObject
    {
        private ISceneGraphNodeContainer container;

        private IEventSinkPin<ICameraObject> rootoutput;

        /// <summary>
        /// State object read from the container's state pin on connect; null while disconnected.
        /// </summary>
        private ICameraObject eventState;
        private IRootPatchPinFactory rootfactory;

	    /// <summary>
	    /// Binds this node as the container's ICameraObject, registers ICameraObject as a state
	    /// type on the state pin, and subscribes to its connect and disconnect events so eventState
	    /// follows the link.
	    /// </summary>
	    public void AssignContainer(ISceneGraphNodeContainer container)
         {
             this.container = container;
             container.BindInterface<ICameraObject>(this);

             container.StatePin.RegisterType<ICameraObject>();
             container.StatePin.StateConnected += StatePin_StateConnected;
             container.StatePin.StateDisconnected += StatePin_StateDisconnected;

         }

        /// <summary>
        /// The state is read on connect and cleared on disconnect.
        /// </summary>
        void StatePin_StateDisconnected(IEventPinInstance source)
        {
            eventState = null;
        }

        void StatePin_StateConnected(IEventPinInstance source)
        {
            // The state object is fetched once per connection, while its Camera is read anew on
            // every access of the Camera property.
            eventState = container.StatePin.GetState<ICameraObject>();
        }

	    public void Dispose()
	    {
	        
	    }

        private CameraSettings settings=new CameraSettings();

        /// <summary>
        /// Returns the connected source's camera, or the default settings when eventState is null.
        /// </summary>
        public CameraSettings Camera
        {
            get
            {
                return eventState != null ? eventState.Camera : settings;
            }
        }
    }

	[SceneGraphNodeAttribute(Name = "LayerOutput", Category = "Renderers", SystemName = "flt.dx11.sg.layeroutput")]
    public class LayerOutputNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>
    {
        /// <summary>
        /// Source pin named "Layer" whose Value is this node.
        /// </summary>
        private GenericDataSourcePin<IRenderObject> rootoutput;

        private IRootPatchPinFactory rootfactory;
        /// <summary>
        /// Returns false, unlike CameraEventNode.
        /// </summary>
        protected override bool NeedParent
        {
            get { return false; }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        protected override void Initialized()
        {

        }

        /// <summary>
        /// Creates the pin once and sets its Value to this node, so a sink reading it receives this
        /// node as its IRenderObject.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            if (rootoutput == null)
            {
                rootoutput = rootfactory.CreateDataSource<IRenderObject>("Layer");
                rootoutput.Value = this;
            }
        }

        /// <summary>
        /// These hooks are empty, so this node draws nothing itself.
        /// </summary>
        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        /// <summary>
        /// Base teardown runs first, then the pin is deleted.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            rootfactory.DeletePin(rootoutput);
        }
    }
}
