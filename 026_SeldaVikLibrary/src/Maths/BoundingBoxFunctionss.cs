/*
 * Operators on SharpDX BoundingBox. A box can be built from two corners, from a center and full
 * size, or from a point list. Other operators give its center, an inflated copy, a point
 * containment test and a scale-then-translate matrix. Two Union overloads merge boxes, one
 * pairwise and one over a whole Spread. No method holds state.
 */
using System.Collections.Generic;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;


namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingBox")]
    public static class BoundingBoxFunctionss
    {
        [Metadata("flt.library.maths.boundingbox.join", Name = "BoundingBox", Category = "Join", Author = "Seldavik")]
        [Operator, Slicewise(false), ViewportDisplay]
        public static BoundingBox Join([Default(new[] { -1.0f, -1.0f, -1.0f })]Vector3 minimum, [Default(new[] { 1.0f, 1.0f, 1.0f })] Vector3 maximum)
        {
            // The corners are used as given; with the defaults the box spans -1 to 1 on every
            // axis.
            return new BoundingBox(minimum, maximum);
        }

        [Metadata("flt.library.maths.boundingbox.joincenterscale", Name = "BoundingBox", Category = "Join", SubCategory = "CenterScale", Author = "Seldavik")]
        [Operator, Slicewise(false), ViewportDisplay]
        public static BoundingBox JoinCenterScale([ViewportTool(ViewportToolType.Translate)] Vector3 center, Vector3 scale)
        {
            // scale is the full size, so half goes each way: center (0,0,0) with scale (2,4,6)
            // gives corners (-1,-2,-3) and (1,2,3).
            var i = scale * 0.5f;

            return new BoundingBox(center - i, center + i);
        }

        [Metadata("flt.library.maths.boundingbox.center", Name = "Center", Category = "BoundingBox", Author = "Seldavik")]
        [Operator,Slicewise(false)]
        public static Vector3 GetCenter(BoundingBox input)
        {
            return input.Center();
        }


        [Metadata("flt.library.maths.boundingbox.inflate", Name = "Inflate", Category = "BoundingBox", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static BoundingBox Inflate(BoundingBox input, float amount)
        {
            // amount is added on every side, so each dimension grows by 2 * amount, and a negative
            // amount shrinks the box.
            return new BoundingBox(input.Minimum - new Vector3(amount), input.Maximum + new Vector3(amount));
        }

        [Metadata("flt.library.maths.boundingbox.containspoint", Name = "Contains", Category = "BoundingBox", SubCategory = "Point", Author = "Seldavik")]
        [Operator, Slicewise(false), ClosedDelegate("flt.library.maths.boundingbox.containspoint.closeddelegate")]
        public static bool ContainsPoint(BoundingBox input, Vector3 point)
        {
            // The point parameter is a local copy and can be passed by ref. Only
            // ContainmentType.Contains yields true.
            return input.Contains(ref point) == ContainmentType.Contains;
        }

        [Metadata("flt.library.maths.boundingbox.transform", Name = "GetMatrix", Category = "BoundingBox", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static Matrix GetTransform(BoundingBox input, bool preserveAspect)
        {
            // With preserveAspect the scale is uniform, using the largest component of Size(), so
            // size (2,4,1) gives Scaling(4); otherwise each axis scales by its own size. In both
            // branches SharpDX row-vector order applies the scaling first, then the translation to
            // the box center.
            if (preserveAspect)
            {
                var i = input.Size();
                var length = i.MaxComponent();
                return Matrix.Scaling(length) * Matrix.Translation(input.Center());
            }
            else
                return Matrix.Scaling(input.Size()) * Matrix.Translation(input.Center());
        }

        [Metadata("flt.library.maths.boundingbox.frompointlist", Name = "FromPointList", Category = "BoundingBox", Author = "Seldavik")]
        [Operator, ViewportDisplay]
        public static BoundingBox ComputeBoundingBox(IReadOnlyList<Vector3> input)
        {
            return BoundsBuilders.BoundingBoxFromPointList(input);
        }

        [Metadata("flt.library.maths.boundingbox.union", Name = "Union", Category = "BoundingBox", Author = "Seldavik")]
        [Operator]
        public static BoundingBox Union(BoundingBox box1, BoundingBox box2)
        {
            return BoundingBox.Merge(box1, box2);
        }
        [Metadata("flt.library.maths.boundingbox.union.aggregate", Name = "Union", Category = "BoundingBox", SubCategory = "Aggregate", Author = "Seldavik")]
        [Operator]
        public static BoundingBox Union(Spread<BoundingBox> boxes)
        {
            // An empty spread yields default(BoundingBox), with both corners at the origin, and
            // does not throw. A single box is returned unchanged.
            if (boxes.SliceCount == 0)
                return default(BoundingBox);
            var result = boxes[0];

            for (var i = 1; i < boxes.SliceCount; i++)
            {
                // Each merge widens the running box, so after the loop it covers every box in the
                // spread.
                result = BoundingBox.Merge(result, boxes[i]);
            }

            return result;
        }

    }
}
