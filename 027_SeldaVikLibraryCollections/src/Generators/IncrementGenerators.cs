/*
 * Static operators that fill a spread supplied by the caller with regularly spaced values. One
 * produces floats from a start and a step, one produces floats spanning from one value to another,
 * and one produces Vector2 points on a hexagonal grid whose alternate rows are offset. Each sizes
 * the output first, then writes every slot in order.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using MathUtils = SeldaVik.Core.Maths.MathUtils;
using SeldaVik.Core.IO;


namespace SeldaVik.Library.Collections.Generators
{
    [FunctionLibrary("Increment generators")]
    public static class IncrementGenerators
    {
        [Metadata("flt.library.collections.generators.step", "Step", "Generators", SubCategory = "Incremental", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void FloatIncrementalGenerator(ref Spread<float> output, float start, float step = 0.1f, int count = 1)
        {
            output.SliceCount = count;
            float sstart = start;
            float sstep = step;

            // Values accumulate by repeated addition, so start 0, step 0.1 and count 3 give 0,
            // 0.1, 0.2 within float rounding.
            for (int i = 0; i < count; i++)
            {
                output[i] = sstart;
                sstart += sstep;
            }
        }

        [Metadata("flt.library.collections.generators.evenbetween", "Step", "Generators", SubCategory = "Range", Author = "nodesmith", HeaderKey = "", Help = "Evenly distributes points along two values")]
        [Operator(false)]
        [IfAnyChanged]
        public static void StepRangeGenerator(ref Spread<float> output, [Default(0f)] float from, [Default(1f)] float to, [Default(1)] int count)
        {
            output.SliceCount = count;

            // The span is divided into count-1 gaps so that both ends are hit: from 0 to 1 with
            // count 5 gives step 0.25 and values 0, 0.25, 0.5, 0.75, 1. With count 1 the divisor
            // is zero, but the loop writes only from before the step is used.
            float step = (to - from) / (count - 1f);

            float index = from;

            for (int i = 0; i < count; i++)
            {
                output[i] = index;
                index += step;
            }
        }

        [Metadata("flt.library.collections.generators.hexagonalgrid", "HexagonalGrid", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void HexagonalGridGenerator(ref Spread<SharpDX.Vector2> output, SharpDX.Vector2 origin, float radius = 1f, int countX = 6, int countY = 6)
        {
            output.SliceCount = countX * countY;

            // Column spacing is sqrt(3)/2 times the radius and row spacing is 0.75 times the
            // radius; with radius 1 these are about 0.866 and 0.75.
            float horizontalSpacing = (float)Math.Sqrt(3f) / 2f * radius;
            float verticalSpacing = 0.75f * radius;

            int index = 0;
            for (int row = 0; row < countY; row++)
            {
                SharpDX.Vector2 rowOffset;
                // Odd rows are shifted right by half a column, which staggers the rows; origin is
                // added after that shift.
                if (row % 2 == 0)
                {
                    rowOffset = new SharpDX.Vector2(0, row * verticalSpacing);
                }
                else
                {
                    rowOffset = new SharpDX.Vector2(horizontalSpacing * 0.5f, row * verticalSpacing);
                }

                rowOffset += origin;

                for (int i = 0; i < countX; i++)
                {
                    output[index++] = rowOffset + new SharpDX.Vector2(i * horizontalSpacing, 0);
                }
            }
        }
    }
}
