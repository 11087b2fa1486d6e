/*
 * Base class for a node's connection point that keeps its on-screen rectangle tied to the parent
 * node's position and records which other pins are linked to it. The layout methods store an
 * offset from the parent and then recompute the drawn bounds and a larger hit area. Connecting and
 * disconnecting call subclass hooks around changes to the local list. Setting the layer order
 * raises an event only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SeldaVik.Runtime.Graph;
using SharpDX;
using Vector2 = SharpDX.Vector2;

namespace SeldaVik.Core.Model.Graph
{
	/// <summary>
	/// Generic singular element for Node access
	/// </summary>
	public abstract class Pin: IPin
	{
		private readonly INode parentnode;
		private RectangleF bounds;
		private RectangleF hitBounds;

		private float offsetx;
		private float offsety;
		private int order;

		public abstract bool AllowConnect(IPin otherpin, bool replace);
        public abstract PinDirection Direction { get; }

        public bool ishover;

        /// <summary>
        /// Connect does not check for duplicates, so repeated calls add repeated entries, and
        /// Remove in Disconnect drops only the first match.
        /// </summary>
        private List<IPin> connectedpins;
        protected abstract void OnConnect(IPin otherpin);
        protected abstract void OnDisconnecting(IPin otherpin);
        protected abstract void OnDisconnected(IPin otherpin);

		public string Name => RawInstance.Name;
		public bool Horizontal { get; set; }
		public bool IsVisible { get; set; }
		public bool IsConnected => RawInstance.IsConnected;
		public INode ParentNode
		{
			[DebuggerStepThrough]
			get { return parentnode; }
		}
		public IPinInstance RawInstance { get; protected set; }
		public IReadOnlyList<IPin> ConnectedPins => connectedpins;
		public abstract PinType PinType { get; }

		public Pin(INode parent, int x, int y, bool h)
		{
			if (parent == null) throw new ArgumentNullException(nameof(parent));
			IsVisible = true;
			parentnode = parent;

			// The initial 5x5 box sits at absolute x,y, and the offsets stay zero until Move or
			// SetBoundsRelative runs Update.
			bounds = new RectangleF(x, y, 5, 5);
			hitBounds = new RectangleF(x, y, 5, 5);
 
			connectedpins = new List<IPin>();

			Horizontal = h;
			Metadata = new PropertyMetadata("pin", 0);
		}

		public PropertyMetadata Metadata { get; protected set; }

		public void Connect(IPin otherpin)
		{
			OnConnect(otherpin);
			connectedpins.Add(otherpin);
		}

		public void Disconnect(IPin otherpin)
		{
			OnDisconnecting(otherpin);
			connectedpins.Remove(otherpin);
			OnDisconnected(otherpin);
		}

		public Vector2 Position
		{
			[DebuggerStepThrough]
			get { return bounds.Center; }
		}

        public void Unselect()
        {
            ishover = false;

        }

        /// <summary>
        /// x and y are offsets from the parent node, not absolute coordinates.
        /// </summary>
        public void SetBoundsRelative(float x, float y, float w, float h)
        {
            offsetx = x;
            offsety = y;

            bounds.Width = w;
            bounds.Height = h;

            Update();
        }

        public RectangleF Bounds
		{
			[DebuggerStepThrough]
			get { return bounds; }
		}

		public RectangleF HitBounds
		{
			[DebuggerStepThrough]
			get { return hitBounds; }
		}

		public void Move(int x, int y)
		{
			offsetx = x;
			offsety = y;

			Update();
		}

		public void Update()
		{
			// Bounds hold absolute coordinates, so this must run again whenever the parent moves.
			var parentx = ParentNode.PositionX;
			var parenty = ParentNode.PositionY;

			bounds.X = parentx + offsetx;
			bounds.Y = parenty + offsety;

            // Copying the struct first leaves bounds unchanged. With the parent at (100,50) and
            // offset (4,6), a 5x5 box at (104,56) becomes a hit box at (101,53) of size 11x11.
            hitBounds = bounds;
            hitBounds.Inflate(3, 3);
		}

        /// <summary>
        /// Layer order for mouse access layering
        /// </summary>
        public int Order
        {
            get { return order; }
            set
            {
                // Assigning the same value again raises no OrderChanged.
                if (order != value)
                {
                    order = value;
                    OrderChanged?.Invoke(this,new System.EventArgs());
                }
            }
        }

        public event EventHandler OrderChanged;


    }
}
