/*
 * Builds index pairs for every unordered pair among count items as two parallel spreads owned by
 * the node, with from holding the lower index and to the higher. The pair count is computed first,
 * both spreads are sized to it, and a nested loop fills them.
 */
using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class ConnectAllGenerators
    {
        Spread<int> indicesFrom = new Spread<int>();
        Spread<int> indicesTo = new Spread<int>();

        [Metadata("flt.library.collections.generators.connectallindices", "ConnectIndices", "Generators",  Author = "nodesmith", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public void Indices([Default(2)] int count, out Spread<int> from, out Spread<int> to)
        {
            // size is the triangular number count*(count-1)/2; count 4 gives 1+2+3 = 6, and count
            // 1 or less gives 0.
            int size = 0;
            for (int i = 1; i < count; i++)
            {
                size += i;
            }

            indicesFrom.SliceCount = size;
            indicesTo.SliceCount = size;

            int[] fromBuffer = indicesFrom.Buffer;
            int[] toBuffer = indicesTo.Buffer;

            int index = 0;
            // For count 3 the pairs come out in the order (0,1), (0,2), (1,2).
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    fromBuffer[index] = i;
                    toBuffer[index] = j;
                    index++;
                }
            }

            from = indicesFrom;
            to = indicesTo;
        }
    }
}
