/*
 * Wraps a given render object so it can sit in a scene graph as a node. It adds an Enabled
 * parameter, a sink pin whose connected source pins fill a child list, and a source pin that
 * publishes the wrapper itself to any parent. Update and Render run the wrapped object first and
 * then each child. AfterRender runs the children first and the wrapped object last. Only Render
 * checks Enabled, and Dispose unhooks the pin events.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11
{
    public class AttachedRenderObjectHandler : IRenderObject, IDisposable
    {
        private INodeParameter<bool> enabled;
        private RenderObjectSinkPin childrenpin;
        private RenderObjectSourcePin parentpin;
        List<IRenderObject> children = new List<IRenderObject>();

        IRenderObject self;

        public AttachedRenderObjectHandler(ISceneGraphNodeContainer container, IRenderObject self)
        {
            this.enabled = container.CreateParameter("Enabled", true);
            this.self = self;


            this.childrenpin = container.PinFactory.CreateRenderObjectSink();

            this.childrenpin.OnConnect += this.OnConnect;
            this.childrenpin.OnDisconnect += this.OnDisconnect;

            this.parentpin = container.PinFactory.CreateRenderObjectSource();
            // Parents receive the wrapper, not the wrapped object, so every call from a parent
            // also reaches the children.
            this.parentpin.Value = this;
        }

        void OnConnect(IDataPinInstance other)
        {
            // The cast expects the connected pin to be a RenderObjectSourcePin; any other pin type
            // throws InvalidCastException.
            var pin = (RenderObjectSourcePin)other;
            this.children.Add(pin.Value);
        }

        void OnDisconnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            // List.Remove drops only the first matching entry, so an object connected twice stays
            // once after one disconnect.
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
            this.self.Update(parent, settings);
            foreach (var child in this.children)
            {
                // Children see the wrapper as their parent, while the wrapped object sees the real
                // parent.
                child.Update(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.IsEnabled(settings)) return;
            this.self.Render(parent, settings);
            foreach (var child in this.children)
            {
                child.Render(this, settings);
            }
        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var child in this.children)
            {
                child.AfterRender(this, settings);
            }
            // The wrapped object runs after its children here, the reverse of the Render order.
            this.self.AfterRender(parent, settings);
        }
    }
}
