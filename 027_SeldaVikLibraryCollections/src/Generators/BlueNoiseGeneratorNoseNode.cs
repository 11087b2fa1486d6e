/*
 * Static library of two operators that fill a Vector2 spread supplied by the caller through
 * BlueNoiseGenerator.Generate. Each operator first sizes the spread to count, then passes count,
 * sampleMultiplier and seed through. Generate2 and Generate3 have identical bodies and the same
 * Vector2 output type; only their registered metadata differs.
 */
using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [FunctionLibrary("Blue noise")]
    public static class BlueNoiseGeneratorNoseNode
    {
        [Metadata("flt.library.collections.generators.bluenoise2", "BlueNoise", "Generators", SubCategory = "2d", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void Generate2([Default(1)]int count, [Default(1)]  int sampleMultiplier, int seed, ref Spread<Vector2> output)
        {
            // The output is sized before generation so that its buffer has room for the count
            // points the generator writes.
            output.SliceCount = count;

            BlueNoiseGenerator.Generate(output.Buffer, count, sampleMultiplier, seed);
        }

        [Metadata("flt.library.collections.generators.bluenoise3", "BlueNoise3", "Generators", SubCategory = "2d", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void Generate3([Default(1)]int count, [Default(1)] int sampleMultiplier, int seed, ref Spread<Vector2> output)
        {
            output.SliceCount = count;

            BlueNoiseGenerator.Generate(output.Buffer, count, sampleMultiplier, seed);
        }
    }
}
