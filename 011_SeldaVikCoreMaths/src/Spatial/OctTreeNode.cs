/*
 * Point octree node: a leaf holds up to maxElements distinct points, and the add that finds it
 * full splits it into eight boxes from BoundingBox.Split, after which points live only in
 * descendants. Inner nodes pass each add to the first child whose box contains the point.
 */
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
	public class OctTreeNode
	{
		private readonly BoundingBox bounds;
		private readonly int         maxElements;
		/// <summary>
		/// Null while the node is a leaf; IsLeaf tests exactly this.
		/// </summary>
		private          OctTreeNode[]        children;
		private          List<Vector3> elements;
		public           BoundingBox          Bounds   { get => bounds; }
		public           IReadOnlyList<Vector3> Elements { get => elements; }
		public OctTreeNode[] Children => children;
		public OctTreeNode(BoundingBox bounds, int maxElements)
		{
			this.bounds   = bounds;
			this.maxElements = maxElements;
			elements      = new List<Vector3>(maxElements);
		}

		public bool AddPoint(Vector3 point)
		{
			if (this.IsLeaf())
			{
				for (int i = 0; i < elements.Count; i++)
				{
					if (point == elements[i]) return false;//To not have duplicates
				}

				// The point is appended before splitting so it is redistributed with the rest;
				// with maxElements=4 the fifth add splits the node.
				if (elements.Count == maxElements)//No free slots
				{
					elements.Add(point);
					Split();
					return true;
				}

				elements.Add(point);
				return true;
			}
			for (int i = 0; i < children.Length; i++)
			{
				if (children[i].bounds.Contains(point) == ContainmentType.Contains)
				{
					return children[i].AddPoint(point);
				}
			}
			// Reached when no child contains the point, so it is not stored.
			return false;
		}

		private void Split()
		{
			children = new OctTreeNode[8];
			//Seems inefficient, but it's convenient, without need to specify every value by hand, also mostly done once
			BoundingBox[] childBounds = bounds.Split();
			for (int i = 0; i < childBounds.Length; i++)
			{
				children[i] = new OctTreeNode(childBounds[i], maxElements);
			}

			for (int i = 0; i < elements.Count; i++)
			{
				for (int j = 0; j < childBounds.Length; j++)
				{
					if (children[j].bounds.Contains(elements[i]) == ContainmentType.Contains)
					{
						children[j].AddPoint(elements[i]);
					}
				}
			}
			elements.Clear();
		}
	}
}
