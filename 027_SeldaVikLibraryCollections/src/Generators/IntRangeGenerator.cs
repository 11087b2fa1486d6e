/*
 * Returns the integers from from toward to, stepping up or down, and appends to itself when
 * inclusive is set. The result is held in one spread that the node owns and reuses.
 */
using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using MathUtils = SeldaVik.Core.Maths.MathUtils;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class IntRangeGenerator
    {
        Spread<int> data = new Spread<int>();

        [Metadata("flt.library.collections.generators.range", "Range", "Generators", SubCategory = "Value", Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<int> Generate(int from, [Default(1)] int to, bool inclusive)
        {
            // Slice count is the distance between the ends, plus one when inclusive: from 2 to 5
            // gives 2, 3, 4, or 2, 3, 4, 5 when inclusive.
            int absDiff = MathUtils.AbsDiff(to, from);

            if (inclusive)
            {
                absDiff++;
            }

            data.SliceCount = absDiff;
            int counter = 0;

            if (from < to)
            {
                for (int i = from; i < to; i++)
                {
                    data[counter++] = i;
                }

                if (inclusive)
                {
                    data[counter++] = to;
                }
            }
            else
            {
                // When from exceeds to the values count down, so from 5 to 2 gives 5, 4, 3. Equal
                // ends give nothing, or only to when inclusive.
                for (int i = from; i > to; i--)
                {
                    data[counter++] = i;
                }

                if (inclusive)
                {
                    data[counter++] = to;
                }
            }


            return data;
        }
    }
}
