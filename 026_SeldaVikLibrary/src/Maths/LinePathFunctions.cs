/*
 * Reveals a polyline progressively. A fractional amount keeps that many whole points of the path
 * plus one point interpolated part-way along the next segment. The result comes back either as a
 * point list or as from/to segment pairs, with the output spreads resized in place.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("LinePath")]
    public static class LinePathFunctions
    {
        [Metadata("flt.library.base.linepath", "LinePath", "2d",Author ="Seldavik", Help = "PI")]
        [Operator(false)]
        public static void LinePath(Spread<Vector2> path,float amount, ref Spread<Vector2> output)
        {
            amount = Math.Max(0, amount);
            int floor_amount = (int)Math.Floor(amount);
            // Amount 2.5 on path A,B,C,D gives four points: A, B, C and the midpoint of C–D. The
            // path needs at least floor(amount)+2 points.
            output.SliceCount = floor_amount + 2;

            for (int i = 0; i <= floor_amount; i++)
            {
                output[i] = path[i];
            }

            output[floor_amount + 1] = Vector2.Lerp(path[floor_amount], path[floor_amount + 1], amount - floor_amount);
        }


        [Metadata("flt.library.base.linepathsegment", "LinePath", "2d", SubCategory = "Segment", Author = "Seldavik", Help = "PI")]
        [Operator(false)]
        public static void LinePath(Spread<Vector2> path, float amount, ref Spread<Vector2> from, ref Spread<Vector2> to)
        {
            amount = Math.Max(0, amount);
            int floor_amount = (int)Math.Floor(amount);
            from.SliceCount = floor_amount+1;
            to.SliceCount = floor_amount + 1;

            for (int i = 0; i < floor_amount; i++)
            {
                from[i] = path[i];
                to[i] = path[i+1];
            }

            from[floor_amount] = path[floor_amount];
            // The last segment starts at path[floor] and stops part-way along. Amount 1.25 yields
            // from [P0,P1] and to [P1, P1+0.25·(P2−P1)].
            to[floor_amount] = Vector2.Lerp(path[floor_amount], path[floor_amount + 1], amount - floor_amount);
        }
    }
}
