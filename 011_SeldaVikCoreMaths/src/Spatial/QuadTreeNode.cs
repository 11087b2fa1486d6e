/*
 * Point quadtree node that works like the octree node but splits its RectangleF into four
 * quarters, and it checks its own bounds on every add.
 */
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
	public class QuadTreeNode
	{
		private readonly RectangleF bounds;
		private readonly int       maxElements;
		private QuadTreeNode[]     children;
		private List<Vector2> elements;
		public RectangleF Bounds { get => bounds; }
		public QuadTreeNode[] Children => children;
		public IReadOnlyList<Vector2> Elements => elements;
		public QuadTreeNode(RectangleF bounds, int maxElements)
		{
			this.bounds  = bounds;
			this.maxElements = maxElements;
			elements     = new List<Vector2>(maxElements);
		}

		public bool AddPoint(Vector2 point)
		{
			// The bounds test runs at every level, so a point outside the rectangle is rejected
			// with false even at a leaf.
			if (!bounds.Contains(point)) return false;

			if (this.IsLeaf())
			{
				// Duplicates are only checked within this leaf.
				for (int i = 0; i < elements.Count; i++)
				{
					if (point == elements[i]) return false;//To not have duplicates
				}

				if (elements.Count == maxElements)//No free slots
				{
					elements.Add(point);
					// Split moves this node's list into the four children, any of which splits
					// again if it receives more than maxElements points.
					Split();
					return true;
				}

				elements.Add(point);
				return true;
			}

			for (int i = 0; i < 4; i++)
			{
				if (children[i].bounds.Contains(point))
				{
					return children[i].AddPoint(point);
				}
			}

			return false;
		}

		private void Split()
		{
			children = new QuadTreeNode[4];
			//Seems inefficient, but it's convenient, without need to specify every value by hand, also mostly done once
			RectangleF[] childBounds = bounds.Split();
			for (int i = 0; i < 4; i++)
			{
				children[i] = new QuadTreeNode(childBounds[i], maxElements);
			}

			for (int i = 0; i < elements.Count; i++)
			{
				for (int j = 0 ; j < 4; j++)
				{
					if (children[j].bounds.Contains(elements[i]))
					{
						children[j].AddPoint(elements[i]);
					}
				}
			}
			elements.Clear();
		}
	}
}
