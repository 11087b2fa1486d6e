/*
 * Hosts scene-graph nodes whose containers come from a factory delegate bound to a scene manager.
 * AttachManager must run before any node is created or the patch evaluates, because those paths
 * call the manager and the delegate. Nodes whose instance is a scene-graph root are collected as
 * they are created. Each evaluation starts a frame on the manager's child processor and then
 * renders them in that order. Assembled state nodes are indexed by their parent's id, so GetInfo
 * can report where the last one for a parent sat.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Nodes.DX11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphPatch : AbstractPatch
    {
        private ISceneManager manager;
        private Func<ISceneManager, SceneGraphNodeContainer> cntFac;

        /// <summary>
        /// Until this runs, both fields are null and invoking cntFac or reading
        /// manager.ChildProcessor throws NullReferenceException.
        /// </summary>
        internal void AttachManager(ISceneManager manager, Func<ISceneManager, SceneGraphNodeContainer> cntFac)
        {
            this.manager = manager;
            this.cntFac = cntFac;
        }



        public override bool ShowPinNames
        {
            get { return false; }
        }

        /// <summary>
        /// Filled only by CreateNode and never pruned here; render order is creation order.
        /// </summary>
        List<ISceneGraphRootNode> rootnodes = new List<ISceneGraphRootNode>();

        public SceneGraphPatch()
            : base()
        {

        }

        protected override void DoEvaluate()
        {
            // The frame must begin before any root renders, so every root in this pass shares one
            // frame.
            this.manager.ChildProcessor.BeginFrame();
            foreach (ISceneGraphRootNode rn in this.rootnodes)
            {
                rn.Render();
            }
        }

        public void CreateProxy(Node node)
        {
            // Positions are truncated to int, so a parent at (10.7, 4.2) gives a proxy at (10, 4).
            Node nw = new Node(new NodeCreationArgs(node.Name, (int)node.PositionX, (int)node.PositionY));
            this.CreateProxyNode(nw, node);
        }

        public void CreateProxyNode(Node proxy, Node parentnode)
        {
            var container = this.cntFac(manager);
            container.SetTitle(parentnode.Name);

            // The proxy gets a fresh container but the parent node's creation arguments.
            proxy.Initialize(new NodeRuntimeArgs(container, container.Instance, this, parentnode.CreationArguments));
            proxy.InvalidatePins();

            // The proxy joins the patch only after it is initialized and its pins are rebuilt.
            this.AddNode(this, proxy);
        }

        protected override void CreateNode(Node node, NodeInstanceCreationArguments args)
        {
            var container = this.cntFac(manager);
            container.SetTitle(args.Metadata.Name);
            var pinfactory = new SceneGraphPinFactory();
            pinfactory.SetNode(node);
            container.Construct(node.Id, pinfactory, this.Context, args);

            node.Initialize(new NodeRuntimeArgs(container, container.Instance, this, args));

            // Inlet nodes take the pin factory of the enclosing container; if that container is
            // not an IRootNodeContainer, the cast throws InvalidCastException.
            if (node.NodeInstance is IInletNode<IRootPatchPinFactory>)
            {
                var inlet = (IInletNode<IRootPatchPinFactory>)node.NodeInstance;
                IRootNodeContainer rootcn = (IRootNodeContainer)this.ParentContainer;
                inlet.SetSubPinFactory(rootcn.PinFactory);
            }

            if (node.NodeInstance is ISceneGraphRootNode)
            {
                ISceneGraphRootNode srn = (ISceneGraphRootNode)node.NodeInstance;
                this.rootnodes.Add(srn);
            }
            
            node.InvalidatePins();
            // A nested patch is initialized last, after its own pins exist.
            if (node.IsPatch)
            {
                node.AsPatch.Initialize();
            }
        }


        internal void AddAssembledNode(Node n)
        {
            base.AddNode(this, n);
            // A newer state node for the same parent overwrites the entry, so GetInfo always sees
            // the latest one.
            if (n.IsState)
            {
                statenodes[n.StateParent.Id] = n;
            }
        }

        /// <summary>
        /// Parent node id to the most recent state node assembled for it; entries are only
        /// overwritten, never removed here.
        /// </summary>
        private readonly Dictionary<Guid, Node> statenodes = new Dictionary<Guid, Node>();

        /// <summary>
        /// The id and current position of the last state node made for the given parent node, so
        /// that a state node made again for it takes its place; null when there was none.
        /// </summary>
        public StateNodeInfo GetInfo(Guid parentId)
        {
            Node node;
            if (!statenodes.TryGetValue(parentId, out node))
            {
                return null;
            }
            return new StateNodeInfo(node.Id, parentId) { X = (int)node.PositionX, Y = (int)node.PositionY };
        }
    }


}
