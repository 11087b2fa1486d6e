/*
 * Holds a patch graph's nodes, links, groups and its records of invalid nodes and links, and is
 * where nodes and links are added and removed. Node creation goes through ConstructNode, which
 * lets a derived class build the node in CreateNode before it is stored. Removing a node cascades:
 * a nested patch is cleared first, then the node's links are removed, then its instance is
 * disposed and the node is detached from groups and invalid links. Every Raise method notifies in
 * the same order: the virtual On hook, then the registered listeners, then the public event.
 * Evaluate runs DoEvaluate between BeginEvaluate and EndEvaluate unless Suspend is in effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core.Engine.Patch;
using SeldaVik.Core.Engine.Patch.Evaluation;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    public abstract class AbstractPatch : IInternalPatch
    {
        #region fields & pins

        private readonly List<Node> nodes;
        private readonly List<Link> links;
        private readonly List<NodeGroup> groups;
        private readonly List<InvalidLink> invalidLinks;

        /// <summary>
        /// Filled only through AddInvalidNode and searched by FindInvalidNode; these entries are
        /// kept apart from nodes, so FindParentNode and the node events never see them.
        /// </summary>
        private readonly List<InvalidNode> invalidNodes = new List<InvalidNode>();

        /// <summary>
        /// The Raise methods call these in registration order; a listener must not register or
        /// unregister from inside a callback, because List.ForEach is walking this list at that
        /// moment.
        /// </summary>
        private readonly List<IPatchListener> listeners = new List<IPatchListener>();

        /// <summary>
        /// Starts as a NullNodeTimingRecoreder instance, so it stays non-null unless something
        /// assigns null.
        /// </summary>
        public INodeTimingRecorder recorder = new NullNodeTimingRecoreder();

        public INode watchedNode;
        public bool ShowNodeGroups = true;

        #endregion fields & pins

        public AbstractPatch()
        {
            nodes = new List<Node>();
            links = new List<Link>();
            invalidLinks = new List<InvalidLink>();
            groups = new List<NodeGroup>();
        }

        #region IPatch implementation

        public void SetReadOnly(bool ro)
        {
            IsReadOnly = ro;
        }

        public void SetUid(Guid uid)
        {
            Id = uid;
        }

        protected virtual void Initialized()
        {
        }

        /// <summary>
        /// The context is stored first so that Initialized, and later the disposal logging in
        /// RemoveNode, can use it. An embedded application forces the patch read-only whatever
        /// SetReadOnly set before. Initialized runs last, so derived classes see both settings.
        /// </summary>
        public void Initialize(IFlareContext context)
        {
            Context = context;
            if (context.AppMode == AppMode.Embedded) IsReadOnly = true;
            Initialized();
        }

        // This method modifies the nodes in the patch, and is implemented by derived classes
        protected abstract void CreateNode(Node node, NodeInstanceCreationArguments args);

        /// <summary>
        /// Called only from Evaluate, between BeginEvaluate and EndEvaluate, and skipped while the
        /// patch is suspended.
        /// </summary>
        protected abstract void DoEvaluate();

        /// <summary>
        /// Matches each pin's RawInstance by reference and returns the first node that owns it, or
        /// null. Only live nodes are searched, never invalid nodes.
        /// </summary>
        public Node FindParentNode(IPinInstance instance)
        {
            foreach (var node in nodes)
            {
                foreach (var pin in node.Pins)
                    if (pin.RawInstance == instance)
                        return node;
            }
            return null;
        }

        #endregion IPatch implementation

        protected IFlareContext Context { get; set; }

        public Guid Id { get; protected set; }

        /// <summary>
        /// Set by ConstructNode on the patch of a node that is itself a patch.
        /// </summary>
        public IPatch ParentPatch { get; private set; }

        /// <summary>
        /// A plain flag with no nesting count: one Resume undoes any number of Suspend calls.
        /// </summary>
        private bool suspended;

        /// <summary>
        /// While suspended (a load in progress) Evaluate does nothing; Resume lets it run again.
        /// </summary>
        public void Suspend()
        {
            suspended = true;
        }

        public void Resume()
        {
            suspended = false;
        }

        /// <summary>
        /// List of all nodes in the patch.
        /// </summary>
        public List<Node> NodeList { get { return nodes; } }

        public List<NodeGroup> Groups { get { return groups; } }

        #region public events

        public event EventHandler BeginEvaluate;
        public event EventHandler EndEvaluate;

        public event EventHandler<SourcedEventArgs<INode>> NodeAdded;
        public event EventHandler<SourcedEventArgs<INode>> NodeRemoved;

        public event EventHandler<SourcedEventArgs<ILink>> LinkAdded;
        public event EventHandler<SourcedEventArgs<ILink>> LinkRemoved;
        #endregion public events

        /// <summary>
        /// Nodes are cleared before links. RemoveNode already removes each node's links, so
        /// ClearLinks then only drops links still left in the list, without calling Delete or
        /// raising LinkRemoved.
        /// </summary>
        public void ClearPatch()
        {
            ClearNodes();
            ClearLinks();
        }

        public void ClearLinks()
        {
            links.Clear();
        }

        public void ClearNodes()
        {
            // Iterates a copy because RemoveNode removes from nodes, and changing a List under
            // foreach throws.
            var l = NodeList.ToList();
            foreach (var n in l) RemoveNode(this, n);
        }

        #region invalid link & node handling
        public IReadOnlyList<INode> Nodes { get { return nodes; } }
        public IReadOnlyList<ILink> Links { get { return links; } }

        public IList<InvalidLink> InvalidLinks { get { return invalidLinks; } }

        public void AddInvalidLink(InvalidLink invalidLink)
        {
            invalidLinks.Add(invalidLink);
        }

        public IList<InvalidNode> InvalidNodes
        {
            get { return invalidNodes; }
        }

        public void AddInvalidNode(InvalidNode invalidNode)
        {
            invalidNodes.Add(invalidNode);
        }

        /// <summary>
        /// Linear search by Id that returns the first match, or null when none matches.
        /// </summary>
        public INode FindInvalidNode(Guid uid)
        {
            for (int i = 0; i < invalidNodes.Count; i++)
            {
                if (invalidNodes[i].Id == uid) return invalidNodes[i];
            }
            return null;
        }
        #endregion invalid link & node handling

        #region add/remove node & link & event

        /// <summary>
        /// The cast throws if the argument is another INode implementation, such as InvalidNode.
        /// </summary>
        public void RemoveNode(object commandSource, INode node)
        {
            var n = (Node)node;
            // A nested patch is emptied first, recursively through its own RemoveNode calls, so
            // its inner links and instances are released before this node goes.
            if (n.IsPatch)
            {
                var patch2 = ((AbstractPatch)n.AsPatch.Patch);
                patch2.ClearPatch();
            }

            //goes through all pins, to visit all incoming and outgoing links
            foreach (var pin in n.Pins)
            {
                //prepare a list with all links, to find all regarding links, then go through it and delete them
                List<Link> s = links.Where(l => l.Contains(pin)).ToList();
                // RemoveLink deletes from links, so the matches were copied with ToList instead of
                // being removed while the Where query enumerated the list.
                s.ForEach(l => RemoveLink(commandSource, l));
            }

            // Raised while the node is still in nodes and not yet disposed, so handlers can still
            // read its state.
            RaiseNodeRemoved(commandSource, n);

            if (n.NodeInstance is IDisposable)
            {
                var instance = (IDisposable)n.NodeInstance;
                // A failing Dispose is logged as two warnings and then swallowed, so the rest of
                // the removal still runs. The logging goes through Context, which Initialize sets.
                try
                {
                    instance.Dispose();
                }
                catch (Exception e)
                {
                    Context.LogConsole.Log(NotificationSeverity.Warning, string.Format("Error disposing node : {0}", n.Title));
                    Context.LogConsole.Log(NotificationSeverity.Warning, e.Message);
                }
            }

            nodes.Remove(n);
            // A group cannot be removed inside the foreach over Groups, so it is held and removed
            // after the loop. A group is marked once it has fewer than two members left, for
            // example a pair that loses one of its nodes.
            NodeGroup groupToRemove = null;
            foreach (var ng in this.Groups)
            {
                if (ng.Nodes.Contains(n))
                {
                    ng.RemoveNode(n);
                    if (ng.Nodes.Count < 2)
                        groupToRemove = ng;
                }
            }

            if (groupToRemove != null)
                groups.Remove(groupToRemove);

            // Entries that name the node at either end are collected first and removed afterwards,
            // because removing by index inside the loop would shift the later entries.
            List<InvalidLink> list = new List<InvalidLink>();
            for (int i = 0; i < this.InvalidLinks.Count; ++i)
                if (invalidLinks[i].Node1 == n || invalidLinks[i].Node2 == n)
                    list.Add(invalidLinks[i]);

            foreach (var invalidLink in list)
                invalidLinks.Remove(invalidLink);
        }

        /// <summary>
        /// CreateNode runs first and may change the node. Only after that is IsPatch checked. A
        /// nested patch then takes the node's Id, and this patch as its ParentPatch, before the
        /// node is stored and NodeAdded is raised.
        /// </summary>
        public void ConstructNode(object commandSource, INode node, NodeInstanceCreationArguments args)
        {
            var n = (Node)node;
            CreateNode(n, args);

            if (n.IsPatch)
            {
                var patch2 = ((AbstractPatch)n.AsPatch.Patch);
                patch2.SetUid(n.Id);
                patch2.ParentPatch = this;
            }

            nodes.Add(n);
            RaiseNodeAdded(commandSource, n);
        }

        /// <summary>
        /// Builds a new Node from the creation arguments, passes it through ConstructNode and
        /// returns that same node.
        /// </summary>
        public INode CreateNode(object commandSource, NodeCreationArgs creationArgs, NodeInstanceCreationArguments instanceArguments)
        {
            var node = new Node(creationArgs);
            ConstructNode(commandSource, node, instanceArguments);
            return node;
        }

        /// <summary>
        /// Stores and announces a node without calling CreateNode and without wiring a nested
        /// patch.
        /// </summary>
        protected void AddNode(object commandSource, Node node)
        {
            nodes.Add(node);
            RaiseNodeAdded(commandSource, node);
        }

        /// <summary>
        /// Delete disconnects both pins before the link leaves the list. LinkRemoved is raised
        /// last, when the link is already gone from Links.
        /// </summary>
        public void RemoveLink(object commandSource, ILink link)
        {
            var l = (Link)link;

            l.Delete();
            links.Remove(l);

            RaiseLinkRemoved(commandSource, l);
        }

        /// <summary>
        /// Notification order is the virtual hook, then each listener, then the public event; the
        /// other three Raise methods use the same order.
        /// </summary>
        private void RaiseNodeAdded(object commandSource, Node node)
        {
            OnNodeAdded(node);
            listeners.ForEach(i => i.NodeAdded(commandSource, node));
            if (NodeAdded != null) NodeAdded(this, new SourcedEventArgs<INode>(commandSource, node));
        }

        private void RaiseNodeRemoved(object commandSource, Node node)
        {
            OnNodeRemoved(node);
            listeners.ForEach(i => i.NodeRemoved(commandSource, node));
            if (NodeRemoved != null) NodeRemoved(this, new SourcedEventArgs<INode>(commandSource, node));
        }

        private void RaiseLinkAdded(object commandSource, Link link)
        {
            OnLinkAdded(link);
            listeners.ForEach(i => i.LinkAdded(commandSource, link));
            if (LinkAdded != null) LinkAdded(this, new SourcedEventArgs<ILink>(commandSource, link));
        }

        private void RaiseLinkRemoved(object commandSource, Link link)
        {
            OnLinkRemoved(link);
            listeners.ForEach(i => i.LinkRemoved(commandSource, link));
            if (LinkRemoved != null) LinkRemoved(this, new SourcedEventArgs<ILink>(commandSource, link));
        }

        /// <summary>
        /// Duplicates are not checked, so a listener registered twice is called twice for each
        /// change; Remove takes out one registration at a time.
        /// </summary>
        public void RegisterListener(IPatchListener listener)
        {
            listeners.Add(listener);
        }

        public void UnregisterListener(IPatchListener listener)
        {
            listeners.Remove(listener);
        }

        #endregion add/remove node & link & event

        #region virtual event handlers
        protected virtual void OnNodeAdded(Node node)
        {
        }

        protected virtual void OnNodeRemoved(Node node)
        {
        }

        protected virtual void OnLinkAdded(ILink link)
        {
        }

        protected virtual void OnLinkRemoved(ILink link)
        {
        }
        #endregion virtual event handlers

        /// <summary>
        /// Both pins must accept the connection. If the second Connect throws, the first is undone
        /// and the exception rethrown, so no pin is left connected one way with no Link recorded.
        /// The Link constructor then sorts the pins into source and sink.
        /// </summary>
        public ILink AddLink(object commandSource, IPin p1, IPin p2)
        {
            p1.Connect(p2);
            try
            {
                p2.Connect(p1);
            }
            catch
            {
                p1.Disconnect(p2);
                throw;
            }
            var l = new Link(p1, p2);
            links.Add(l);
            RaiseLinkAdded(commandSource, l);
            return l;
        }

        public void Evaluate()
        {
            // While suspended, neither event is raised and DoEvaluate is skipped. Otherwise
            // BeginEvaluate comes before DoEvaluate, and EndEvaluate follows only if DoEvaluate
            // returns without throwing.
            if (suspended) return;
            if (BeginEvaluate != null) BeginEvaluate(this, new EventArgs());
            DoEvaluate();
            if (EndEvaluate != null) EndEvaluate(this, new EventArgs());
        }

        /// <summary>
        /// Does nothing here; it is reached only through the single-argument Evaluate below.
        /// </summary>
        protected virtual void EarlyEvaluate(INodeContainer node) { }
        [Obsolete("??")]
        public void Evaluate(INodeContainer node)
        {
            EarlyEvaluate(node);
        }

        public INodeContainer ParentContainer { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// These virtual flags give the defaults that derived patches can override: pin names
        /// shown, tool-tip names off, dependent links prevented, automaton allowed and inspector
        /// pins hidden.
        /// </summary>
        public virtual bool PinToolTipName { get { return false; } }

        public virtual bool ShowPinNames { get { return true; } }

        public virtual bool PreventDependentLink { get { return true; } }

        public virtual bool AllowAutomaton { get { return true; } }

        public virtual bool ShowInputPinsInInspector { get { return false; } }

        public virtual bool ShowOutputPinsInInspector { get { return false; } }

        /// <summary>
        /// No parameter counts as exposed, and ExposeParameter does nothing, unless a derived class
        /// overrides both.
        /// </summary>
        public virtual bool IsExposed(INodeParameter p) { return false; }

        public virtual void ExposeParameter(INode node, INodeParameter rp)
        {
        }
    }
}
