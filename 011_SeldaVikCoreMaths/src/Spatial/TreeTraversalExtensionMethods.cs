using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
	/// <summary>
	/// Contains basic traversal methods
	/// </summary>
	public static class TreeTraversalExtensionMethods
	{
		public static bool IsLeaf(this QuadTreeNode quadTreeNode) => quadTreeNode.Children == null;
		public static bool IsLeaf(this OctTreeNode  octTreeNode)  => octTreeNode.Children  == null;
		/// <summary>
		/// A whole branch is skipped when cullFunction returns false for its bounds; only leaves
		/// run elementAction.
		/// </summary>
		public static void Traverse(this QuadTreeNode quadTreeNode, Func<RectangleF, bool> cullFunction, Action<Vector2> elementAction)
		{
			if (!cullFunction.Invoke(quadTreeNode.Bounds)) return;

			if (quadTreeNode.IsLeaf())
			{
				for (int i = 0; i < quadTreeNode.Elements.Count; i++)
				{
					elementAction.Invoke(quadTreeNode.Elements[i]);
				}
				return;
			}

			for (int i = 0; i < quadTreeNode.Children.Length; i++)
			{
				Traverse(quadTreeNode.Children[i], cullFunction, elementAction);
			}
		}

		/// <summary>
		/// Accepts action for traversal, wich accepts node
		/// </summary>
		public static void Traverse(this QuadTreeNode quadTreeNode, Action<QuadTreeNode> elementAction)
		{
			// Only leaves are passed to elementAction; inner nodes are visited but never handed
			// over.
			if (quadTreeNode.IsLeaf())
			{
				elementAction.Invoke(quadTreeNode);
				return;
			}

			for (int i = 0; i < quadTreeNode.Children.Length; i++)
			{
				Traverse(quadTreeNode.Children[i], elementAction);
			}
		}

		/// <summary>
		/// Traverses OctTree, culling whole branches
		/// </summary>
		/// <param name="cullFunction">Function which determines whether elements are inside a bounding volume</param>
		/// <param name="elementAction">Action to perform on elements</param>
		public static void Traverse(this OctTreeNode octTreeNode, Func<BoundingBox, bool> cullFunction, Action<Vector3> elementAction)
		{
			if (!cullFunction.Invoke(octTreeNode.Bounds)) return; //If octTree node is not in view, there is no need to iterate

			if (octTreeNode.IsLeaf())
			{
				for (int i = 0; i < octTreeNode.Elements.Count; i++)
				{
					elementAction.Invoke(octTreeNode.Elements[i]);
				}
				return;
			}
			for (int i = 0; i < octTreeNode.Children.Length; i++)
			{
				Traverse(octTreeNode.Children[i], cullFunction, elementAction);
			}
		}
	}
}
