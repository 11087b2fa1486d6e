/*
 * Scene graph node that sits above any number of child render objects. During Update it hands the
 * light of each connected point light object to the settings, then updates every child with itself
 * as parent, and it forwards Render and AfterRender the same way. Children are tracked through the
 * sink pin's connect and disconnect events, and the source pin exposes the node itself so another
 * node can take it as a child.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System.Collections.Generic;

namespace SeldaVik.Nodes.DX11
{
    [global::SeldaVik.API.DX11.SceneGraphNode(Name = "AttachPointLight", Category = "RenderObjects", SubCategory = "Attachment", SystemName = "flt.dx11.sg.pointlightattach", Help = "Attach an environment map object")]
    public class AttachPointLightNode : ISceneGraphNodeInstance, IRenderObject
    {
        #region fields
        protected INodeParameter<bool> enabled;

        /// <summary>
        /// Update reads ChildCount and each Children[i].Light from this handler.
        /// </summary>
        private MultipleGenericHandler<IPointLightObject> handlers;

        private RenderObjectSinkPin childrenpin;
        private RenderObjectSourcePin parentpin;

        /// <summary>
        /// Kept in connection order; a value connected twice appears twice, and Remove drops only
        /// its first match.
        /// </summary>
        private List<IRenderObject> children = new List<IRenderObject>();
        #endregion
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.enabled = container.CreateParameter<bool>("Enabled", true);
            this.handlers = new MultipleGenericHandler<IPointLightObject>(container);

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
            // Lights are attached before the children update, even when Enabled is false, since
            // only Render checks that flag.
            for (int i = 0; i < this.handlers.ChildCount; i++)
            {
                settings.AttachPointLight(this.handlers.Children[i].Light);
            }

            for(int i = 0; i < this.children.Count; i++)
            {
                this.children[i].Update(this, settings);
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
            // Disabling skips this subtree's rendering but not its Update or AfterRender calls.
            if (!this.enabled.Value)
                return;

            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].Render(this, settings);
            }
        }
    }
}
