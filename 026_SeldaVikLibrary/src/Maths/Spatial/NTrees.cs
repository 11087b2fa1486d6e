/*
 * Builds quad trees over 2d points and oct trees over 3d points, then finds tree points near given
 * positions. FromPoints sizes the root to the bounds of the input and then adds each point. The
 * lookup and connect functions hand Traverse a region test against a circle or sphere, plus a
 * callback that keeps only points strictly closer than the radius, comparing squared distances. A
 * null tree gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Spatial;

using SharpDX;

namespace SeldaVik.Library.Maths.Spatial
{
    /// <summary>
    /// Builds quad trees and oct trees from points and looks up points in them
    /// </summary>
    [FunctionLibrary("NTrees")]
    public static class NTrees
    {
        /// <summary>
        /// Returns a QuadTreeNode from a set of input points
        /// </summary>
        [Metadata("flt.automaton.generators.quadtree.frompoints", "QuadTree", "FromPoints")]
        [Operator(false)]
        public static QuadTreeNode FromPoints(IReadOnlyList<Vector2> input, [Default(1)] int maxElements)
        {
            // A null list or a capacity below 1 yields an empty tree with default bounds and
            // capacity 1 instead of failing.
            if (input == null || maxElements < 1)
            {
                return new QuadTreeNode(default(RectangleF), 1);
            }

            // The root covers the bounding rectangle of the input points before any point is added
            // to it.
            RectangleF bounds = BoundsBuilders.BoundingRectangleFromPointList(input);
            QuadTreeNode node = new QuadTreeNode(bounds, maxElements);

            for (int i = 0; i < input.Count; i++)
            {
                node.AddPoint(input[i]);
            }

            return node;
        }

        /// <summary>
        /// Returns the points of a QuadTree that lie within a radius
        /// </summary>
        /// <returns>The points in a radius</returns>
        [Metadata("flt.automaton.generators.quadtree.lookuppoints", "LookupPoints", "QuadTree")]
        [Operator(false)]
        public static IReadOnlyList<Vector2> Lookup(QuadTreeNode input, Vector2 position, float radius = 0.05f)
        {
            List<Vector2> result = new List<Vector2>(128);

            // Squaring once lets each point be tested without a square root. Example: radius 0.05
            // gives rsq 0.0025, so a point 0.04 away (0.0016) is kept, while one exactly 0.05 away
            // is not, since the test is strict.
            float rsq = radius * radius;

            Action<Vector2> distanceCheck = new Action<Vector2>(v =>
            {
                if (Vector2.DistanceSquared(position, v) < rsq) result.Add(v);
            });

            if (input != null)
            {
                // The region test only decides which parts of the tree are visited; distanceCheck
                // still applies the exact circle test to each point it receives.
                input.Traverse(r => SplitExtensionMethods.Intersect(r, position, radius), v => distanceCheck(v));
            }

            return result;
        }

        /// <summary>
        /// Returns segments from each position to the QuadTree points within a radius
        /// </summary>
        [Metadata("flt.automaton.generators.quadtree.connectpoints", "ConnectPoints", "QuadTree")]
        [Operator(false)]
        public static IReadOnlyList<Segment2> Connect(QuadTreeNode input, IReadOnlyList<Vector2> positions, float radius = 0.05f)
        {
            List<Segment2> result = new List<Segment2>(128);

            if (input == null)
            {
                return result;
            }

            float rsq = radius * radius;

            // Each position gets its own closure over that position, but all of them append to the
            // shared result, so a tree point near two positions gives two segments.
            for (int i = 0; i < positions.Count; i++)
            {
                Vector2 position = positions[i];

                Action<Vector2> distanceCheck = new Action<Vector2>(v =>
                {
                    if (Vector2.DistanceSquared(position, v) < rsq) result.Add(new Segment2(position, v));
                });

                input.Traverse(r => SplitExtensionMethods.Intersect(r, position, radius), v => distanceCheck(v));
            }

            return result;
        }

        /// <summary>
        /// Returns the bounds of every node of a QuadTree
        /// </summary>
        [Metadata("flt.automaton.generators.quadtree.allleaf", "AllLeaf", "QuadTree")]
        [Operator(false)]
        public static Spread<RectangleF> AllLeaf(QuadTreeNode input)
        {
            StructList<RectangleF> result = new StructList<RectangleF>(128);

            if (input == null)
            {
                return new Spread<RectangleF>();
            }

            // Each node handed to the callback adds its bounds to the list.
            input.Traverse(qn => result.Add(qn.Bounds));

            // Only the first result.Count entries of the internal array form the spread.
            return new Spread<RectangleF>(result.InternalArray, result.Count);
        }

        /// <summary>
        /// Returns an OctTreeNode from a set of input points
        /// </summary>
        [Metadata("flt.automaton.generators.octtree.frompoints", "OctTree", "FromPoints")]
        [Operator(false)]
        public static OctTreeNode FromPoints(IReadOnlyList<Vector3> input, [Default(1)] int maxElements)
        {
            if (input == null || maxElements < 1)
            {
                // Follows the same fallback as the quad tree: a null list or a capacity below 1
                // gives an empty tree with default bounds.
                return new OctTreeNode(default(BoundingBox), 1);
            }

            BoundingBox bounds = BoundsBuilders.BoundingBoxFromPointList(input);
            OctTreeNode node = new OctTreeNode(bounds, maxElements);

            for (int i = 0; i < input.Count; i++)
            {
                node.AddPoint(input[i]);
            }

            return node;
        }

        /// <summary>
        /// Returns the points of an OctTree that lie within a radius
        /// </summary>
        [Metadata("flt.automaton.generators.octtree.lookup", "LookupPoints", "OctTree")]
        [Operator(false)]
        public static List<Vector3> Lookup(OctTreeNode input, Vector3 position, float radius = 0.05f)
        {
            List<Vector3> result = new List<Vector3>(128);

            float rsq = radius * radius;
            // The sphere is built once and serves as the region test for every node visited.
            BoundingSphere bsp = new BoundingSphere(position, radius);

            Action<Vector3> distanceCheck = new Action<Vector3>(v =>
            {
                // The strict squared-distance test matches the 2d lookup, so a point exactly on
                // the sphere is left out.
                if (Vector3.DistanceSquared(position, v) < rsq) result.Add(v);
            });

            if (input != null)
            {
                input.Traverse(r => r.Intersects(bsp), v => distanceCheck(v));
            }

            return result;
        }

        /// <summary>
        /// Returns segments from each position to the OctTree points within a radius
        /// </summary>
        [Metadata("flt.automaton.generators.octtree.connectpoints", "Connect", "OctTree")]
        [Operator(false)]
        public static List<Segment3> ConnectOctTree(OctTreeNode input, IReadOnlyList<Vector3> positions, float radius = 0.05f)
        {
            List<Segment3> result = new List<Segment3>(128);

            if (input == null)
            {
                return result;
            }

            float rsq = radius * radius;

            foreach (Vector3 p in positions)
            {
                // Positions are 3D, as the tree's points, for the sphere and distance checks.
                Vector3 position = p;
                // A fresh sphere is built per position, so each region test matches the position
                // being connected.
                BoundingSphere bsp = new BoundingSphere(position, radius);

                Action<Vector3> distanceCheck = new Action<Vector3>(v =>
                {
                    if (Vector3.DistanceSquared(position, v) < rsq) result.Add(new Segment3(position, v));
                });

                input.Traverse(r => r.Intersects(bsp), v => distanceCheck(v));
            }

            return result;
        }
    }
}
