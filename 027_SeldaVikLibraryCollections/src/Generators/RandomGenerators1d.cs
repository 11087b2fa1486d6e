/*
 * Fills one float spread owned by the node with count values derived from a seed. Either
 * RandomGenerator.GenerateFloat works from an input and a width, or
 * GaussianNormalGenerator.GenerateFloat works from an input and a standard deviation. Both
 * operators write the same spread and return it.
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
    public class RandomGenerators1d
    {
        Spread<float> data = new Spread<float>();

        [Metadata("flt.library.collections.generators.randomfloat", "RandomValues", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<float> FloatRandomGenerator(float input, [Default(1f)] float width, int seed, [Default(1)] int count)
        {
            // The spread is sized before generation so that the range 0 to SliceCount covers
            // exactly count slots.
            data.SliceCount = count;
            RandomGenerator.GenerateFloat(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }

        [Metadata("flt.library.collections.generators.gaussianfloat", "GaussianValues", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<float> FloatGaussianGenerator(float input, [Default(1f)] float standardDeviation, int seed, [Default(1)] int count)
        {
            data.SliceCount = count;
            GaussianNormalGenerator.GenerateFloat(input, standardDeviation, seed, data.Buffer, 0, count);
            return data;
        }
    }
}
