/*
 * Runs a nested automaton patch through a SimplePatchEvaluator and keeps two kinds of proxy
 * records: parameter outlets (OutletData) and whole-node outlets (OutletNodeData). When exposing
 * by user action, it builds a node, container and pin factory, binds the instance, registers it
 * with the evaluator and adds it to the patch. When exposing from a file, it rebinds a matching
 * record or parks a pending definition. CreateNode records outlet instances and subscribes to
 * their Loaded events. Those handlers finish binding whatever definitions are still pending once
 * the serialized Id arrives, so either arrival order ends with the outlet bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Engine.Nodes.Automaton;
using SeldaVik.Core.Engine.Patch;
using SeldaVik.Core.Engine.Patch.Evaluation;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Automaton;
using INode = SeldaVik.Runtime.Graph.INode;

namespace SeldaVik.Graph.Model
{
	public class AutomatonPatch: AbstractPatch
	{
		/// <summary>
		/// The same evaluator object is also assigned to the base recorder in the constructor, so
		/// recording and evaluation share one node registry.
		/// </summary>
		private SimplePatchEvaluator<AutomatonNodeContainer> evaluator;
		/// <summary>
		/// Created once, for the first inlet node added while the parent container is an automaton
		/// container; every later inlet reuses it.
		/// </summary>
		public AutomatonOutputPinFactoryAdapter outputAdapter;
		private readonly Runtime.IGlobalNodeLister nodeLister;

		public override bool PinToolTipName { get { return true; } }

		public override bool ShowPinNames { get { return true; } }

		public override bool AllowAutomaton { get { return false; } }

		public bool IsLocal
		{
			get;
			set;
		}

		/// <summary>
		/// Outlets for single exposed parameters.
		/// </summary>
		private List<OutletData> outletnodes = new List<OutletData>();
		/// <summary>
		/// Outlets mirroring whole nodes.
		/// </summary>
		private List<OutletNodeData> proxies = new List<OutletNodeData>();
        /// <summary>
        /// Parameter exposures read from file whose outlet has not yet received its serialized Id.
        /// </summary>
        private List<OutletDef> pendingdef = new List<OutletDef>();
        /// <summary>
        /// Node exposures read from file that wait for NodeInstance_Loaded.
        /// </summary>
        private List<OutletNodeDef> pendingnodedef = new List<OutletNodeDef>();
		/// <summary>
		/// Each distinct parent patch of an exposed node or parameter, added once.
		/// </summary>
		private List<IInternalPatch> patches = new List<IInternalPatch>();

		public AutomatonPatch(Runtime.IGlobalNodeLister nodeLister)
			: base()
		{
			// Every instance gets this same fixed Id.
			Id = new Guid("545C9C96-4721-4FFC-AE2E-AC600CEBABE4");
            this.nodeLister = nodeLister;
            this.IsLocal = false;
			evaluator = new SimplePatchEvaluator<AutomatonNodeContainer>();
			recorder = evaluator;
		}

		public void ReInit()
		{
			Initialized();
		}

        public bool IsConnected(Node n, INodeParameter p)
        {
            // Compares the proxy's deserialized NodeId with n.Id; with no matching proxy the
            // answer is false.
            var proxy = proxies.Where(op => op.Instance.NodeId == n.Id).FirstOrDefault();
            if (proxy == null)
                return false;

            return proxy.Instance.IsConnected(p);
        }

		public bool IsExposed(Node n)
		{
			// Compares by reference with each proxy's mirrored node.
			for(int i = 0; i < proxies.Count; i++)
			{
				if(proxies[i].Instance.ExposedNode == n)
				{
					return true;
				}
			}

			return false;
		}
		public void ExposeNode(object commandSource, Node n, bool fromfile)
		{
            // Exposing a node that is already mirrored is a no-op, so repeated requests create no
            // duplicate proxies.
            if (IsExposed(n)) return;
            
            // First of all, we create the node on the current Patch
			if (!fromfile)
			{
				Runtime.INodeMetadata meta;

                // The boolean result is ignored; meta supplies the container title and the
                // creation arguments below.
                nodeLister.TryFindBySystemName("flt.automaton.proxy", out meta);
                
                // Creating this hard node
				var nodecreationargs = new NodeCreationArgs(n.Title, 0, 0);
				// The proxy node starts at position 0,0 and carries the exposed node's title.
				var node = new Node(nodecreationargs);
				var container = new AutomatonNodeContainer();
				container.SetTitle(meta.Name);
				var pinfact = new AutomatonPinFactory();
				pinfact.SetNode(node);
				
				// Construct the graph node
				container.Construct(node.Id, pinfact, this.Context, new Runtime.NodeInstanceCreationArguments(meta));
            
                // Create the proxy data for keeping track of the node
				OutletNodeData data = new OutletNodeData();
				data.Instance = container.Instance as AutomatonNodeOutletNodeInstance;
				data.Node = node;
				data.Container = container;

				// Initialize comes after Construct because it reads container.Instance, which
				// Construct produces.
				data.Node.Initialize(new NodeRuntimeArgs(data.Container, data.Instance, this, new Runtime.NodeInstanceCreationArguments(meta)));

				// Injecting the hard node into the automaton
				data.Instance.ExposeNode(n);
				var inst = data.Instance;
				// The local inst is captured by the closure; true registers the proxy for
				// synchronous evaluation.
				evaluator.RegisterNode(data.Node, data.Container, () => inst.Evaluate(), true);
				AddNode(commandSource, data.Node);

                // Prepare the serialization
				if (!patches.Contains(n.ParentPatch))
				{
					patches.Add((IInternalPatch)n.ParentPatch);
				}
				proxies.Add(data);
			}
			else
			{
                // Deserialize the node onto the automaton
                // Find the node if any
				OutletNodeData existing = null;
				// If several proxies share the Id, the last one found wins.
				foreach (var prm in proxies)
				{
					if (prm.Instance.NodeId == n.Id)
					{
						existing = prm;
					}
                }

                // Inject the node
				if (existing != null)
				{
					existing.Instance.ExposeNode(n);
				}
                else
                {
                    var def = new OutletNodeDef();
                    def.Node = n;
                    // Waits in pendingnodedef until an outlet node with this Id raises Loaded.
                    pendingnodedef.Add(def);
                }
			}
		}

        /// <summary>
        /// Returns the node that owns the exposed parameter. FindExposedOutlet, by contrast,
        /// returns the outlet node itself.
        /// </summary>
        public Node GetOutlet(INodeParameter p)
        {
            foreach (var outlet in outletnodes)
            {
                if (outlet.Instance.exposedParameter.RawParameter == p)
                    return outlet.Instance.exposedParameter.Node;
            }
            return null;
        }


		public void ExposeParameter(object commandSource, INode parentNode, INodeParameter parentParemeter, bool fromfile)
		{
			if (!fromfile)
			{

				Runtime.INodeMetadata meta;
				nodeLister.TryFindBySystemName("flt.automaton.outlet", out meta);
                
                // Create the outlet node
				var outletnode = new Node(new NodeCreationArgs(parentNode.Title, 0, 0));

				var container = new AutomatonNodeContainer();
				container.SetTitle(meta.Name);

				var pinfact = new AutomatonPinFactory();
				pinfact.SetNode(outletnode);

				// Construct the graph node
                container.Construct(outletnode.Id, pinfact, Context, new Runtime.NodeInstanceCreationArguments(meta));

                // Create the serializable proxy data
                OutletData data = new OutletData();
                data.Instance = container.Instance as AutomatonParameterOutletNodeInstance;
                data.Node = outletnode;
                data.Container = container;

                data.Node.Initialize(new NodeRuntimeArgs(data.Container, data.Instance, this, new Runtime.NodeInstanceCreationArguments(meta)));

                // The title is built as "parent-parameter"; for example, node "Blur" with
                // parameter "Radius" gives "Blur-Radius". The handler on the next line rebuilds it
                // after every rename.
                outletnode.NodeContainer.Title.Value = parentNode.Title + "-" + parentParemeter.Name;
                parentNode.Renamed += (sender, args) => outletnode.NodeContainer.Title.Value = parentNode.Title + "-" + parentParemeter.Name;

                // And expose the parameter
                data.Instance.ExposeParameter(parentNode, parentParemeter);
                var inst = data.Instance;
                evaluator.RegisterNode(data.Node, data.Container, () => inst.Evaluate(), true);
                AddNode(commandSource,data.Node);

				if(!patches.Contains(parentNode.ParentPatch)){
					patches.Add((IInternalPatch)parentNode.ParentPatch);
				}

                this.outletnodes.Add(data);
			}
            else
            {
                OutletData data = null;
                // A match needs both the node Id and the parameter name, because one node can have
                // several exposed parameters.
                foreach (var outlet in this.outletnodes)
                {
                    // Find the outlet if it exists
                    if (outlet.Instance.NodeId == parentNode.Id && outlet.Instance.ParamName == parentParemeter.Name)
                    {
                        data = outlet;
                    }
                }

                if (data != null)
                {
                    // Reinject the parameter
                    data.Instance.ExposeParameter(parentNode, parentParemeter);
                    if(!patches.Contains(parentNode.ParentPatch)){
						patches.Add((IInternalPatch)parentNode.ParentPatch);
					}
                    // The match stays in outletnodes after reinjection, so later lookups by
                    // parameter still see it.
                }
                else
                {
                    // If it doesn't exist - put it in a pending state.
                    var def = new OutletDef();
                    def.Node = parentNode;
                    def.Param = parentParemeter;
                    // Waits in pendingdef until the matching outlet raises Loaded.
                    pendingdef.Add(def);
                }
            }
        }

        /// <summary>
        /// Matches by reference against each outlet's exposed RawParameter and returns the outlet
        /// node, or null.
        /// </summary>
        public INode FindExposedOutlet(INodeParameter p)
        {
            for (int i = 0; i < outletnodes.Count; i++)
            {
                var o = outletnodes[i];
                if (o.Instance.exposedParameter.RawParameter == p)
                {
                    return o.Node;
                }
            }

            return null;
        }

		public void UnExposeParameter(INodeParameter p)
		{

		}

		protected override void Initialized()
		{

		}
			

		protected override void DoEvaluate()
		{
			// The cast requires the watched node's container to be an AutomatonNodeContainer.
			if(watchedNode != null){
                var automatoncnt = (AutomatonNodeContainer)((SeldaVik.Core.Model.Graph.Node)watchedNode).NodeContainer;
				evaluator.watchednode = automatoncnt;
			}else{
				evaluator.watchednode = null;
			}
			evaluator.Evaluate (Context);
		}
			
		protected override void OnNodeAdded(Node node)
		{
            // For inlet nodes, pins are routed through an adapter over the parent container's pin
            // factory. This happens only when this patch is hosted in an automaton container.
            if (node.NodeInstance is IInletNode<Runtime.Graph.IAutomatonPinFactory>)
            {
                if (ParentContainer is IAutomatonNodeContainer)
                {
                    var pinFactory = (ParentContainer as IAutomatonNodeContainer).PinFactory;
                    if (outputAdapter == null)
                    {
                        outputAdapter = new AutomatonOutputPinFactoryAdapter(pinFactory);
                    }
                    var inlet = node.NodeInstance as IInletNode<Runtime.Graph.IAutomatonPinFactory>;
                    inlet.SetSubPinFactory(outputAdapter);
                }
            }
		}			

		protected override void OnNodeRemoved(Node node)
		{
            var rc = node.NodeContainer as AutomatonNodeContainer;
			if(rc.Instance is AutomatonNodeOutletNodeInstance){
				// First expects a proxy record for every outlet-node instance that is removed.
				var proxy = proxies.Where(p => p.Instance == rc.Instance).First();
				proxies.Remove(proxy);
			}
            // Every removed node leaves the evaluator, whatever its kind.
            evaluator.UnregisterNode(node);
		}
			
		protected override void CreateNode(Node node, Runtime.NodeInstanceCreationArguments args)
		{
			var container = new AutomatonNodeContainer();
			container.SetTitle(args.Metadata.Name);
			var pinfact = new AutomatonPinFactory();
            pinfact.SetNode(node);

			// Construct the graph node
			container.Construct(node.Id, pinfact, this.Context, args);

			// Initialize the serializeable node
			node.Initialize(new NodeRuntimeArgs(container, container.Instance, this, args));

			// Both outlet kinds and AlwaysRun nodes are registered as synchronous; all other nodes
			// are not.
			bool needSyncEval = false;
			// Create the proxy node
			if (node.NodeInstance is AutomatonParameterOutletNodeInstance)
			{
				OutletData data = new OutletData();
				data.Instance = node.NodeInstance as AutomatonParameterOutletNodeInstance;
				data.Node = node;
				// Subscribing here lets the instance's later Loaded event resolve a pending
				// OutletDef.
				data.Instance.Loaded += Instance_Loaded;
				data.Container = container;
				this.outletnodes.Add(data);
				needSyncEval = true;
			}
            if (node.NodeInstance is AutomatonNodeOutletNodeInstance)
            {
                var data = new OutletNodeData();
                data.Instance = node.NodeInstance as AutomatonNodeOutletNodeInstance;
                data.Node = node;
                data.Container = container;
                data.Instance.Loaded += this.NodeInstance_Loaded;

                this.proxies.Add(data);
                needSyncEval = true;
            }

            if (args.Metadata.AlwaysRun)
                needSyncEval = true;

			
			// Register it in the evaluation system
			var inst = (IAutomatonNodeInstance)container.Instance;
			// The local inst is captured so the delegate calls this node's instance on each
			// evaluation.
			evaluator.RegisterNode(node, container, () => inst.Evaluate(), needSyncEval);
		}

        /// <summary>
        /// Binds every pending node definition whose node Id equals the loaded outlet's NodeId, but
        /// removes only the last matching one.
        /// </summary>
        private void NodeInstance_Loaded(object sender, EventArgs e)
        {
            AutomatonNodeOutletNodeInstance om = (AutomatonNodeOutletNodeInstance)sender;

            OutletNodeDef existing = null;
            foreach (var outlet in this.pendingnodedef)
            {
                // Is it this outlet ?
                if (outlet.Node.Id == om.NodeId)
                {
                    existing = outlet;
                    // Rebind
                    om.ExposeNode(outlet.Node);
                }
            }
            if (existing != null)
                pendingnodedef.Remove(existing);
        }

        /// <summary>
        /// The match needs the node Id and the parameter name together; for example, NodeId X with
        /// "Radius" binds only the def holding X and "Radius".
        /// </summary>
        private void Instance_Loaded(object sender, EventArgs e)
        {
            AutomatonParameterOutletNodeInstance om = (AutomatonParameterOutletNodeInstance)sender;

            OutletDef existing = null;
            foreach (var outlet in this.pendingdef)
            {
                // Is it this outlet ?
                if (outlet.Node.Id == om.NodeId && outlet.Param.Name == om.ParamName)
                {
                    existing = outlet;
                    // Rebind
                    om.ExposeParameter(outlet.Node, outlet.Param);
                }
            }
            if (existing != null)
                pendingdef.Remove(existing);
        }

		#region SerializationTrick

        /// <summary>
        /// Plain holder records that link each outlet to its node and container.
        /// </summary>
        private class OutletData
        {
			public Node Node { get; set; }
			public AutomatonParameterOutletNodeInstance Instance { get; set; }
			public AutomatonNodeContainer Container { get; set; }
        }

        private class OutletNodeData
        {
            public Node Node;
            public AutomatonNodeOutletNodeInstance Instance { get; set; }
            public AutomatonNodeContainer Container { get; set; }
        }

        /// <summary>
        /// Holds the data needed to rebind a parameter once its outlet is loaded.
        /// </summary>
        private class OutletDef
        {
            public INode Node { get; set; }
            public INodeParameter Param { get; set; }
        }

		private class OutletNodeDef
        {
            public Node Node { get; set; }
        }

		#endregion
    }
}
