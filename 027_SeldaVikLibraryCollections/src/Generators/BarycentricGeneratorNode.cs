/*
 * Fills one Vector3 spread owned by the node through BarycentricGenerator.Generate, using a seed
 * and a count, and returns that same spread instance on every call.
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
    public class BarycentricGeneratorNode
    {
        private Spread<Vector3> data = new Spread<Vector3>();

        [Metadata("flt.library.collections.generators.barycentric", "Barycentric", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector3> Generate(int seed, [Default(1)] int count)
        {
            // Resizing first makes SliceCount equal count, so the generator fills exactly slots 0
            // through count-1.
            data.SliceCount = count;

            BarycentricGenerator.Generate(data.Buffer, seed, 0, data.SliceCount);

            return data;
        }

    }
}
