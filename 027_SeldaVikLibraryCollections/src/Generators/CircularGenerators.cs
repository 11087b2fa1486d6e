/*
 * Generates count Vector2 points through CircleGenerator.GenerateXY from a center, size, cycles
 * and phase. The points are written into one spread owned by the node, and that same instance is
 * returned on each call.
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
    public class CircularGenerators
    {
        Spread<Vector2> data = new Spread<Vector2>();

        [Metadata("flt.library.collections.generators.circular", "Circular", "Generators", SubCategory = "2d", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> CircularGenerator2(Vector2 center, [Default(new float[] { 0.5f, 0.5f })] Vector2 size, float phase, [Default(1f)] float cycles, [Default(1)] int count)
        {
            data.SliceCount = count;

            // The generator takes cycles before phase, which is the reverse of the operator's own
            // parameter order.
            CircleGenerator.GenerateXY(data.Buffer, center, size, cycles, phase, 0, count);

            return data;
        }
    }
}
