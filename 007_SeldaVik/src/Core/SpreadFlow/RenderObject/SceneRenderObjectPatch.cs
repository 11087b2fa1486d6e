/*
 * Exposes a nested scene patch as one render object that can sit in a parent render graph and also
 * host children. It collects the layer output nodes inside the patch as they are added or removed.
 * It also collects the render objects connected to its sink pin, and publishes itself on its
 * source pin. Update, Render and AfterRender forward to both lists, passing the outer parent to
 * the inner layer outputs and itself as the parent to connected children.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using System.Collections.Generic;

namespace SeldaVik.Core.SpreadFlow.RenderObject
    {
    [SceneGraphNode(Name = "SubLayer", Category = "RenderObject", SubCategory = "Patch", SystemName = "flt.root.dx11.scenelayerPatch")]
    public class SceneRenderObjectPatch : Core.DX11.Patches.SceneSubPatchNodeInstance<SceneGraphPatch>, IRenderObject
        {
        /// <summary>
        /// Holds the values of connected source pins in connection order, which is the order they
        /// are updated and drawn.
        /// </summary>
        List<IRenderObject> children = new List<IRenderObject>();
        /// <summary>
        /// Layer output nodes found inside the nested patch; they receive this object's own parent,
        /// not this object.
        /// </summary>
        List<LayerOutputNode> renderables = new List<LayerOutputNode>();
        protected SeldaVik.API.INodeParameter<bool> enabled;
        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;
        readonly SceneGraphNodeFactory containerFactory;
        readonly ISceneManager renderer;

        public SceneRenderObjectPatch(ISceneManager renderer, SceneGraphNodeFactory snFac)
        {
            this.renderer = renderer;
            this.containerFactory = snFac;
        }

        /// <summary>
        /// The node handlers keep renderables in step with the patch's contents; only nodes whose
        /// instance is a LayerOutputNode are tracked.
        /// </summary>
        protected override void CreateControl()
            {
            patch.AttachManager(this.renderer, this.containerFactory.Factory);
            patch.NodeAdded += Patch_NodeAdded;
            patch.NodeRemoved += Patch_NodeRemoved;
            }

        private void Patch_NodeRemoved(object sender, SourcedEventArgs<SeldaVik.Runtime.Graph.INode> e)
            {
            var node = (SeldaVik.Core.Model.Graph.Node)e.Data;
            if (node.NodeInstance is LayerOutputNode)
                {
                LayerOutputNode rendererOutput = (LayerOutputNode)node.NodeInstance;
                this.renderables.Remove(rendererOutput);
                }
            }

        private void Patch_NodeAdded(object sender, SourcedEventArgs<SeldaVik.Runtime.Graph.INode> e)
            {
            var node = (SeldaVik.Core.Model.Graph.Node)e.Data;
            if(node.NodeInstance is LayerOutputNode)
                {
                LayerOutputNode rendererOutput = (LayerOutputNode)node.NodeInstance;
                this.renderables.Add(rendererOutput);
                }
            }

        protected override void Initialized()
            {
            // Defaults to true. When false, the patch is not evaluated and nothing is drawn,
            // though Update still reaches the inner outputs and children.
            enabled = Container.CreateParameter<bool>("Enabled", true);
            
            childrenpin = Container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;


            parentpin = Container.PinFactory.CreateRenderObjectSource();
            // Publishing this instance lets downstream sinks add it as a child render object.
            parentpin.Value = this;

            }


        private void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
            {
            // The other end of a render-object sink is taken to be a source pin, and its current
            // value is stored. Disconnecting removes the first matching entry.
            RenderObjectSourcePin pin = (RenderObjectSourcePin)other;
            this.children.Add(pin.Value);
            }

        private void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
            {
            RenderObjectSourcePin pin = (RenderObjectSourcePin)other;
            this.children.Remove(pin.Value);
            }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
            {
            // Evaluate runs first, before any inner output or child is updated.
            if(enabled.Value)
                Evaluate();

            foreach (var item in renderables)
                {
                item.Update(parent,settings);
                }

            foreach (var child in children)
                {
                child.Update(this,settings);
                }
            }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
            {
            if (!enabled.Value)
                return;

            foreach (var item in renderables)
                {
                item.Render(parent,settings);
                }

            foreach (var child in children)
                {
                child.Render(this,settings);
                }
            }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
            {
            // Runs in the reverse order of Render: children first, then the inner outputs.
            foreach (var child in children)
                {
                child.AfterRender(this,settings);
                }

            foreach (var item in renderables)
                {
                item.AfterRender(parent,settings);
                }
            }
        }
}
