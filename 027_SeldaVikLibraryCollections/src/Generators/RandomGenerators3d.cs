using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    /// <summary>
    /// The spread is reused between calls, and the returned reference stays the same instance.
    /// </summary>
    [Stateful]
    public class RandomGenerators3d
    {
        readonly Spread<Vector3> data = new Spread<Vector3>();


        [Metadata("flt.library.collections.generators.randomvector3", "RandomVector3", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector3> Generate(Vector3 input, [Default(1f)] Vector3 width, int seed, [Default(1)] int count)
        {
            data.SliceCount = count;
            // The same seed and count give the same vectors, placed around input and spread by
            // width.
            RandomGenerator.GenerateVector3(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }
    }
}
