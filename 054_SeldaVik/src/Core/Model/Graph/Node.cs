/*
 * Graph model of one node: its identity, position, size, fold and content visibility, and its
 * pins. A Node is built from NodeCreationArgs, and Initialize later supplies the NodeRuntimeArgs
 * that Title, Metadata, ParentPatch, NodeContainer and Parameters read from, so all of these need
 * Initialize first; only NodeInstance returns null before it. Initialize also marks the node as a
 * patch when its instance is an IPatchInstance, and AbstractPatch relies on that to wire and clear
 * nested patches. Setters raise their events only when the value changes, and any change of
 * position or of the pin set refreshes every pin through Update.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Model.Graph
{
    public class Node : INode, SeldaVik.Runtime.IInspectable
    {
        #region fields & pins
        private IContent innerContent;
        private NodeRuntimeArgs runtime;
        private RectangleF contentBounds;
        private readonly List<Pin> pins;
        bool folded;
        bool contentVisible;
        #endregion fields & pins

        #region events
        public event EventHandler Renamed;
        public event EventHandler Moved;
        public event EventHandler ContentChanged;
        public event EventHandler ContentVisibilityChanged;
        #endregion events

        #region Public API

        public Guid Id { get; protected set; }
        public string Name { get; protected set; }

        public string Title
        {
            // Read from the runtime container on every access, so a rename on the container shows
            // here at once; container_Renamed relays that rename as this node's Renamed event.
            get { return runtime.NodeContainer.Title.Value; }
        }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// A state node: made by its patch for an event pin of StateParent, not by the user.
        /// </summary>
        public bool IsState { get; set; }

        public Node StateParent { get; set; }

        public bool IsVisible { get; set; }

        public float PositionX { get; private set; }

        public float PositionY { get; private set; }

        public float Width { get; private set; }

        public float Height { get; private set; }

        public RectangleF ContentBounds
        {
            get { return contentBounds; }
        }

        public IContent InnerContent
        {
            get
            {
                return innerContent;
            }
            set
            {
                // Assigning the same content again raises no ContentChanged.
                if (innerContent == value)
                    return;
                innerContent = value;
                if (ContentChanged != null) ContentChanged(this, new EventArgs());
            }
        }

        public INodeMetadata Metadata
        {
            get
            {
                return runtime.CreationArgs?.Metadata;
            }
        }
        public NodeInstanceCreationArguments CreationArguments
        {
            get
            {
                return runtime.CreationArgs;
            }
        }

        public IPatch ParentPatch
        {
            get
            {
                return runtime.ParentPatch;
            }
        }

        public INodeContainer NodeContainer
        {
            get
            {
                return runtime.NodeContainer;
            }
        }

        /// <summary>
        /// The null-conditional makes this null before Initialize, and the IDisposable check in
        /// AbstractPatch.RemoveNode then does nothing.
        /// </summary>
        public INodeInstance NodeInstance
        {
            get
            {
                return runtime?.NodeInstance;
            }
        }

        public event PinEventHandler PinAdded;
        public event PinEventHandler BeforePinRemoved;
        public event PinEventHandler AfterPinRemoved;

        public IReadOnlyList<IPin> Pins
        {
            get
            {
                return pins;
            }
        }

        /// <summary>
        /// The same list as Pins, but writable; adding through it skips PinAdded and
        /// InvalidatePins, unlike AddPin.
        /// </summary>
        public List<Pin> PinList
        {
            get
            {
                return pins;
            }
        }

        public bool IsContentVisible
        {
            get
            {
                return contentVisible;
            }
            set
            {
                if (contentVisible == value)
                    return;
                contentVisible = value;
                if (ContentVisibilityChanged != null) ContentVisibilityChanged(this, new EventArgs());
            }
        }

        public bool Folded
        {
            get
            {
                return folded;

            }
            set
            {
                // Only a real change raises FoldedChanded, which carries this node in
                // NodeEventArgs.
                if (folded == value)
                    return;
                folded = value;
                if (FoldedChanded != null) FoldedChanded(this, new NodeEventArgs(this));
            }
        }

        public void ToggleFolding()
        {
            Folded = !folded;
        }

        public event NodeEventHandler FoldedChanded;
        #endregion Public API

        #region internal api

        public bool IsPatch { get; protected set; }

        public IPatchInstance AsPatch { get; protected set; }

        /// <summary>
        /// Only changes Id, and no event is raised.
        /// </summary>
        public void ReassignId(Guid uid)
        {
            this.Id = uid;
        }

        #region Initializers
        public bool firstdraw = true;

        public Node(NodeCreationArgs creationArguments)
        {
            if (creationArguments == null)
                throw new ArgumentNullException("creationArguments");

            this.Id = creationArguments.Uid;
            this.Name = creationArguments.Name;
            this.PositionX = creationArguments.X;
            this.PositionY = creationArguments.Y;
            pins = new List<Pin>();
            IsReadOnly = false;
            IsVisible = true;
        }

        /// <summary>
        /// Throws on null. It subscribes to the container's Renamed so that Node.Renamed fires on
        /// container renames, sets IsPatch and AsPatch when the instance is an IPatchInstance, and
        /// then updates every pin.
        /// </summary>
        public void Initialize(NodeRuntimeArgs runtimeArgs)
        {
            if (runtimeArgs == null)
                throw new ArgumentNullException("runtimeArgs");

            this.runtime = runtimeArgs;
            runtime.NodeContainer.Renamed += container_Renamed;

            if (runtime.NodeInstance is IPatchInstance)
            {
                IsPatch = true;
                AsPatch = (IPatchInstance)runtime.NodeInstance;
            }

            InvalidatePins();
        }

        void container_Renamed(object sender, EventArgs e)
        {
            if (Renamed != null) Renamed(this, new EventArgs());
        }

        #endregion

        #region Management
        /// <summary>
        /// Calls Update on every pin in list order; AddPin, Move and SetPosition call this after
        /// their changes.
        /// </summary>
        public void InvalidatePins()
        {
            for (int i = 0; i < pins.Count; i++)
                pins[i].Update();
        }

        /// <summary>
        /// Links touching the pin are removed through the parent patch first, so none is left
        /// referring to a removed pin. BeforePinRemoved fires while the pin is still in Pins, and
        /// AfterPinRemoved after it has left. This needs Initialize, since ParentPatch comes from
        /// runtime, and the parent patch must implement IInternalPatch.
        /// </summary>
        public void RemovePin(object commandSource, Pin pin)
        {
            var links = runtime.ParentPatch.FindAllLinks(pin);
            foreach (var l in links)
            {
                var p = (IInternalPatch)runtime.ParentPatch;
                p.RemoveLink(commandSource, l);
            }

            if (BeforePinRemoved != null) BeforePinRemoved(this, new PinEventArgs(pin));

            pins.Remove(pin);

            if (AfterPinRemoved != null) AfterPinRemoved(this, new PinEventArgs(pin));
        }

        /// <summary>
        /// Linear search by exact name that returns the first hit, or null when none matches; it
        /// reads NodeContainer, so it needs Initialize.
        /// </summary>
        public INodeParameter FindParameter(string name)
        {
            for (int i = 0; i < NodeContainer.Parameters.Count; i++)
                if (NodeContainer.Parameters[i].Name == name)
                    return NodeContainer.Parameters[i];
            return null;
        }

        /// <summary>
        /// PinAdded is raised before the pins are updated, so handlers see the new pin before
        /// Update has run on it.
        /// </summary>
        public void AddPin(Pin pin)
        {
            pins.Add(pin);

            if (PinAdded != null) PinAdded(this, new PinEventArgs(pin));

            InvalidatePins();
        }

        /// <summary>
        /// A relative move: a node at (10, 20) moved by (5, -5) ends at (15, 15). Pins are updated
        /// before Moved is raised.
        /// </summary>
        public void Move(float x, float y)
        {
            PositionX += x;
            PositionY += y;

            InvalidatePins();

            if (Moved != null) Moved(this, new EventArgs());
        }

        /// <summary>
        /// Stores layout values only; no event is raised and the pins are not updated.
        /// </summary>
        public void UpdateBounds(float width, float height, RectangleF contentBounds)
        {
            Width = width;
            Height = height;
            this.contentBounds = contentBounds;
        }

        public void SetPosition(object commandSource, Vector2 v)
        {
            SetPosition(commandSource, v.X, v.Y);
        }

        /// <summary>
        /// The absolute counterpart of Move, with the same pin update and event order.
        /// </summary>
        public void SetPosition(object commandSource, float x, float y)
        {
            PositionX = x;
            PositionY = y;

            InvalidatePins();

            if (Moved != null) Moved(this, new EventArgs());
        }
        #endregion
        #endregion internal api

        /// <summary>
        /// Reads the container's parameter list directly, so it needs Initialize.
        /// </summary>
        public IReadOnlyList<IParameter> Parameters { get { return runtime.NodeContainer.Parameters; } }
    }
}
