/*
 * Wraps a graph node with integer grid-cell bounds and hit-tests points or rectangles against them
 * after scaling cells by a snap size.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SharpDX;

namespace SeldaVik.Runtime.ControlLayout
{
    public class ControlNode
    {
        private readonly INode node;
        private readonly INodeInstance uiNode;
        /// <summary>
        /// A public field rather than a property, so callers can change the struct's members in
        /// place.
        /// </summary>
        public Rectangle SnappedBounds;


        public INode Node => node;

        public ControlNode(INode node)
            : this(node,new Rectangle(0,0,1,1))
        {
           
        }
        public ControlNode(INode node, Rectangle bounds )
        {
            this.node = node;
            uiNode = node.NodeInstance;
            SnappedBounds = bounds;
        }

        /// <summary>
        /// Scales every component by snapValue with no spacing, e.g. bounds (2,3,1,1) with snap 40
        /// give (80,120,40,40).
        /// </summary>
        private RectangleF ApplySnap(int snapValue)
        {
            int gridX = SnappedBounds.X * snapValue;
            int gridY = SnappedBounds.Y * snapValue;
            int gridW = SnappedBounds.Width * snapValue;
            int gridH = SnappedBounds.Height * snapValue;

            return new RectangleF(gridX, gridY, gridW, gridH);
        }

        public bool CheckHit(int x, int y, int snapValue)
        {
            return ApplySnap(snapValue).Contains((float)x, (float)y);
        }

        public bool CheckHit(RectangleF rectangle, int snapValue)
        {
            return ApplySnap(snapValue).Intersects(rectangle);
        }
    }
}
