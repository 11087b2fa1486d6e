/*
 * Gives a scene graph node an Enabled parameter, a sink pin whose connections fill a child list,
 * and a source pin that publishes either the handler or a supplied owner to parent nodes. The
 * handler draws nothing itself. Update and Render return early when Enabled is false and otherwise
 * hand the child list to UpdateAll and RenderAll with the handler as parent. AfterRender reaches
 * the children whether or not the node is enabled. Dispose only unsubscribes the pin handlers and
 * leaves the list as it is.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.DX11.SceneGraph;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11
{
    public class RenderObjectHandler : IRenderObject, IDisposable
    {
        private INodeParameter<bool> enabled;
        private RenderObjectSinkPin childrenpin;
        private RenderObjectSourcePin parentpin;

        /// <summary>
        /// Only the connect and disconnect handlers change this list, so children run in the order
        /// they were connected.
        /// </summary>
        List<IRenderObject> children = new List<IRenderObject>();

        public RenderObjectHandler(ISceneGraphNodeContainer container, IRenderObject owner = null)
        {
            this.enabled = container.CreateParameter("Enabled", true);

            this.childrenpin = container.PinFactory.CreateRenderObjectSink();

            this.childrenpin.OnConnect += this.OnConnect;
            this.childrenpin.OnDisconnect += this.OnDisconnect;

            this.parentpin = container.PinFactory.CreateRenderObjectSource();
            // An owner given is handed to the parent in place of the handler, so its own Render runs.
            this.parentpin.Value = owner ?? this;
        }

        void OnConnect(IDataPinInstance other)
        {
            // The cast expects a RenderObjectSourcePin; any other pin type throws
            // InvalidCastException.
            var pin = (RenderObjectSourcePin)other;
            this.children.Add(pin.Value);
        }

        void OnDisconnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            this.children.Remove(pin.Value);
        }

        public void Dispose()
        {
            this.childrenpin.OnConnect -= this.OnConnect;
            this.childrenpin.OnDisconnect -= this.OnDisconnect;
        }

        public virtual bool IsEnabled(SceneGraphSettings settings)
        {
            return this.enabled.Value;
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.IsEnabled(settings)) return;
            // Children get this handler as their parent even when an owner was published upward.
            // The incoming parent argument is not passed on.
            this.children.UpdateAll(this, settings);
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.IsEnabled(settings)) return;
            this.children.RenderAll(this, settings);
        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // Unlike Update and Render, this loop has no Enabled check.
            foreach (var child in this.children)
            {
                child.AfterRender(this, settings);
            }
        }
    }
}
