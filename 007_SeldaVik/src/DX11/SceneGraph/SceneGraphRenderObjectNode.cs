using System;
using System.Collections.Generic;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Defines the <see cref="SceneGraphRenderObjectNode" />
    /// </summary>
    public abstract class SceneGraphRenderObjectNode : ISceneGraphNodeInstance, IRenderObject
    {

        /// <summary>
        /// Gets a value indicating whether AllowControllers
        /// </summary>
        protected abstract bool AllowControllers { get; }

        /// <summary>
        /// Defines the doupdate
        /// </summary>
        protected INodeParameter<Boolean> doupdate;

        /// <summary>
        /// Defines the enabled
        /// </summary>
        protected INodeParameter<Boolean> enabled;

        /// <summary>
        /// Defines the castshadow
        /// </summary>
        protected INodeParameter<Boolean> castshadow;

        /// <summary>
        /// Defines the childrenpin
        /// </summary>
        private RenderObjectSinkPin childrenpin;

        /// <summary>
        /// Defines the parentpin
        /// </summary>
        private RenderObjectSourcePin parentpin;

        /// <summary>
        /// Defines the state
        /// </summary>
        private IStateObject state;

        /// <summary>
        /// Defines the renderContext
        /// </summary>
        private RenderContext renderContext;

        /// <summary>
        /// Gets the RenderContext
        /// </summary>
        protected RenderContext RenderContext
        {
            get { return renderContext; }
            private set { renderContext = value; }
        }

        /// <summary>
        /// Defines the renderDevice
        /// </summary>
        private RenderDevice renderDevice;

        /// <summary>
        /// Gets the RenderDevice
        /// </summary>
        protected RenderDevice RenderDevice
        {
            get { return renderDevice; }
            private set { renderDevice = value; }
        }

        /// <summary>
        /// Defines the container
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Gets the Container
        /// </summary>
        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value; }
        }

        /// <summary>
        /// Defines the children
        /// </summary>
        protected List<IRenderObject> children = new List<IRenderObject>();

        /// <summary>
        /// The OnAfterRender
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        protected abstract void OnAfterRender(IRenderObject parent, SceneGraphSettings settings);

        /// <summary>
        /// The OnRender
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        protected abstract void OnRender(IRenderObject parent, SceneGraphSettings settings);

        /// <summary>
        /// The OnUpdate
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        protected abstract void OnUpdate(IRenderObject parent, SceneGraphSettings settings);

        /// <summary>
        /// The Initialized
        /// </summary>
        protected virtual void Initialized()
        {
        }


        /// <summary>
        /// Defines the ctrls
        /// </summary>
        private List<IControllerObject> ctrls = new List<IControllerObject>();

        /// <summary>
        /// Gets a value indicating whether NeedParent
        /// </summary>
        protected virtual bool NeedParent
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The AssignContainer
        /// </summary>
        /// <param name="container">The container<see cref="ISceneGraphNodeContainer"/></param>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // The context, device and container are stored before any handler or pin is created,
            // so the event handlers and Initialized can already use them.
            RenderContext = container.RenderContext;
            RenderDevice = container.RenderDevice;
            Container = container;
            // Each node accepts a state object, and controllers only when the subclass allows
            // them.
            Container.AddHandler<IStateObject>(true);
            if (AllowControllers)
            {
                Container.AddHandler<IControllerObject>(true);
            }

            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // These three parameters all start as true, so a new node updates, renders and casts
            // shadows until the user switches them off.
            doupdate = container.CreateParameter<bool>("Do Update", true);
            enabled = container.CreateParameter<bool>("Enabled", true);
            castshadow = container.CreateParameter<bool>("Cast Shadow", true);
            childrenpin = container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;
            // Only nodes that need a parent get an output pin; that pin exposes this node so a
            // parent can add it as a child.
            if (NeedParent)
            {
                parentpin = container.PinFactory.CreateRenderObjectSource();
                parentpin.Value = this;
            }
            Initialized();
        }

        /// <summary>
        /// The Sink_SubObjectDisconnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IStateObject)
            {
                state = null;
            }
            // A node can hold several controllers, so the list is rebuilt from the sink's current
            // sources instead of changing a single entry.
            if (instance is IControllerObject)
            {
                ctrls = Container.Sink.FindSources<IControllerObject>();
            }
        }

        /// <summary>
        /// The Sink_SubObjectConnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IStateObject)
            {
                state = (IStateObject)instance;
            }
            if (instance is IControllerObject)
            {
                ctrls = Container.Sink.FindSources<IControllerObject>();
            }
        }

        /// <summary>
        /// The OnConnect
        /// </summary>
        /// <param name="other">The other<see cref="IDataPinInstance"/></param>
        private void OnConnect(IDataPinInstance other)
        {
            RenderObjectSourcePin pin = (RenderObjectSourcePin)other;
            // Connecting the same source twice adds it twice to the list, and it is then updated
            // and rendered twice.
            children.Add(pin.Value);
        }

        /// <summary>
        /// The OnDisconnect
        /// </summary>
        /// <param name="other">The other<see cref="IDataPinInstance"/></param>
        private void OnDisconnect(IDataPinInstance other)
        {
            RenderObjectSourcePin pin = (RenderObjectSourcePin)other;
            // List.Remove takes out only the first matching entry, and does nothing if the object
            // is not in the list.
            children.Remove(pin.Value);
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        public virtual void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // When updating is switched off, the children are skipped as well as this node.
            if (!doupdate.Value)
            {
                return;
            }
            OnUpdate(parent, settings);
            foreach (var o in children)
            {
                o.Update(this, settings);
            }
        }

        /// <summary>
        /// The Render
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!enabled.Value)
            {
                return;
            }
            // During a shadow pass, a node that does not cast shadows is skipped together with all
            // of its children.
            if (settings.RenderHint == eRenderHint.Shadow && !castshadow.Value)
            {
                return;
            }

            // Controllers run before this node's own state is pushed, so they do not see that
            // state.
            foreach (var c in ctrls)
            {
                c.Render(this, settings);
            }

            // The state is pushed only around this node's own draw and popped before the children
            // render, so it does not carry down to them.
            if (state != null)
            {
                settings.RenderContext.RenderStateStack.Push(state.State);
            }
            OnRender(parent, settings);
            if (state != null)
            {
                settings.RenderContext.RenderStateStack.Pop();
            }

            foreach (var o in children)
            {
                o.Render(this, settings);
            }
        }

        /// <summary>
        /// The AfterRender
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // AfterRender goes children first and then this node, the reverse of Update and
            // Render, and it does not check the enabled or do-update flags.
            foreach (var o in children)
            {
                o.AfterRender(this, settings);
            }
            OnAfterRender(parent, settings);
        }
    }
}
