/*
 * Scene graph node that renders its children under a chosen viewport index. Render saves the
 * settings' current ViewportIndex, sets it to the Viewport ID parameter, renders each child with
 * this node as parent and restores the saved value. Update and AfterRender forward to the children
 * without touching the index, and Enabled gates only Render.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using System.Collections.Generic;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Nodes.DX11
{
    [global::SeldaVik.API.DX11.SceneGraphNode(Name = "ViewportID", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.viewportID", Help = "Attach a custom viewport index")]
    public class ViewportIDNode : ISceneGraphNodeInstance, IRenderObject
    {
        #region fields
        protected INodeParameter<bool> enabled;
        private INodeParameter<int> index;

        private RenderObjectSinkPin childrenpin;
        private RenderObjectSourcePin parentpin;

        private List<IRenderObject> children = new List<IRenderObject>();
        #endregion
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.enabled = container.CreateParameter<bool>("Enabled", true);
            // Defaults to 0 and is applied as is, with no range check.
            this.index = container.CreateParameter<int>("Viewport ID", 0);

            this.childrenpin = container.PinFactory.CreateRenderObjectSink();
            this.childrenpin.OnConnect += OnConnect;
            this.childrenpin.OnDisconnect += OnDisconnect;

            this.parentpin = container.PinFactory.CreateRenderObjectSource();
            this.parentpin.Value = this;
        }

        private void OnConnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            this.children.Add(pin.Value);
        }

        private void OnDisconnect(IDataPinInstance other)
        {
            var pin = (RenderObjectSourcePin)other;
            this.children.Remove(pin.Value);
        }

        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in this.children)
            {
                c.Update(this, settings);
            }
        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.enabled.Value)
                return;

            // Saving and restoring scopes the change to this subtree, so nested ViewportID nodes
            // compose and later siblings see the parent's index again. Example: with a parent
            // index of 0 and this node set to 2, the children render with 2 and the next sibling
            // with 0.
            var prevIndex = settings.ViewportIndex;
            settings.ViewportIndex = this.index.Value;

            foreach (var c in this.children)
            {
                c.Render(this, settings);
            }

            settings.ViewportIndex = prevIndex;
        }
    }
}
