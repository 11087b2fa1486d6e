/*
 * Pairs each element of a spread with its successor, writing the first of each pair to outputFrom
 * and the second to outputTo. Inputs with fewer than two slices produce two empty outputs.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [FunctionLibrary("ConnectNext")]
    public class ConnectNextGenerators
    {
        [Metadata("flt.library.collections.generic.connectnext", "ConnectNext", "Generic", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static void ConnectNext<T>(Spread<T> input, ref Spread<T> outputFrom, ref Spread<T> outputTo)
        {
            int outputSize = input.SliceCount - 1;

            if (outputSize <= 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            outputFrom.SliceCount = outputSize;
            outputTo.SliceCount = outputSize;

            // For input [a, b, c] this yields from [a, b] and to [b, c].
            for (int i = 0; i < outputSize; i++)
            {
                outputFrom[i] = input[i];
                outputTo[i] = input[i + 1];
            }
        }
    }
}
