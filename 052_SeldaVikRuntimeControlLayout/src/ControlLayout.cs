/*
 * Tracks the controls placed on a grid layout as a dictionary of ControlNode wrappers keyed by
 * their graph node's Id, and holds the grid settings used to turn grid cells into pixels. A node
 * is registered once with its cell bounds, and NodeAdded is raised for each new entry. Removal
 * simply drops the entry.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
using SharpDX;

namespace SeldaVik.Runtime.ControlLayout
{
    public class ControlLayout
    {
        private readonly ControlLayoutGridSettings gridSettings;
        /// <summary>
        /// Raised only when a new ControlNode is created, never for a duplicate registration or a
        /// removal.
        /// </summary>
        public event EventHandler<GenericEventArgs<ControlNode>> NodeAdded;

        public ControlLayoutGridSettings GridSettings => gridSettings;

        /// <summary>
        /// Holds at most one ControlNode per node Id, which is what makes duplicate registrations
        /// no-ops.
        /// </summary>
        private Dictionary<Guid, ControlNode> controlNodeDictionary = new Dictionary<Guid, ControlNode>();

        public IEnumerable<ControlNode> Nodes => controlNodeDictionary.Values;

        public ControlLayout(ControlLayoutGridSettings gridSettings)
        {
            if (gridSettings == null)
                throw new ArgumentNullException(nameof(gridSettings));

            this.gridSettings = gridSettings;
        }

        public void RegisterNode(INode node)
        {
            // Places the node in a single 1x1 cell at grid origin (0,0).
            RegisterNode(node, new Rectangle(0,0,1,1));
        }
        /// <summary>
        /// Register a node in space
        /// </summary>
        public void RegisterNode(INode node, Rectangle rect)
        {
            // A node whose Id is already present is ignored: its existing bounds stay and no event
            // fires.
            if (controlNodeDictionary.ContainsKey(node.Id)) return;

            ControlNode cNode = new ControlNode(node, rect);
            controlNodeDictionary.Add(node.Id, cNode);
            // Raised after insertion, so handlers already see the new node in Nodes.
            NodeAdded?.Invoke(this, new GenericEventArgs<ControlNode>(cNode));
        }
       
        public void RemoveNode(Guid nodeId)
        {
            // An unknown Id leaves the dictionary unchanged and raises no event.
            controlNodeDictionary.Remove(nodeId);
        }
    }

    /// <summary>
    /// This class contains the grid settings for the control layout.
    /// </summary>
    public class ControlLayoutGridSettings
    {
        private int gridSnap;
        private int gridSpaceX;
        private int gridSpaceY;

        /// <summary>
        /// Defaults to a snap of 40 units per cell with no spacing between cells.
        /// </summary>
        public ControlLayoutGridSettings() : this(40, 0,0)
        {
        }

        public ControlLayoutGridSettings(int gridSnap, int gridSpaceX, int gridSpaceY)
        {
            this.gridSnap = gridSnap;
            this.gridSpaceX = gridSpaceX;
            this.gridSpaceY = gridSpaceY;
        }

        public int GridSnap
        {
            get { return gridSnap; }
            set
            {
                // Values of zero or less are ignored and the previous value is kept; the
                // constructor does not apply this check.
                if(value > 0) gridSnap = value;
            }
        }

        public int GridSpaceX
        {
            get { return gridSpaceX; }
            set
            {
                if(value > 0) gridSpaceX = value;
            }
        }

        public int GridSpaceY
        {
            get { return gridSpaceY; }
            set
            {
                if(value > 0) gridSpaceY = value;
            }
        }
    }
}
