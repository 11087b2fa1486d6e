/*
 * Produces Vector2 point sets in one spread owned by the node. Generate takes random values around
 * an input from RandomGenerator. The disc variants take Poisson disc samples inside a circle,
 * ellipse or rectangle from PoissonDiscGenerator, passing along a modulation function. In the disc
 * variants the number of points is decided by the sampler, not by the caller.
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
    public class RandomGenerators2d
    {
        /// <summary>
        /// readonly fixes only the reference; every operator refills this same instance and returns
        /// it.
        /// </summary>
        readonly Spread<Vector2> data = new Spread<Vector2>();

        [Metadata("flt.library.collections.generators.randomvector2", "RandomVector2", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> Generate(Vector2 input, [Default(1f)] Vector2 width, int seed, [Default(1)] int count)
        {
            data.SliceCount = count;
            RandomGenerator.GenerateVector2(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }

        [Metadata("flt.library.collections.generators.disccircle", "PoissonDiscCircle", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscCircle(Vector2 center, [Default(0.1f)] float radius, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            // A new System.Random is seeded from the input on each call, so a given seed yields
            // the same random sequence.
            Random random = new Random(seed);
            var poisson = PoissonDiscGenerator.SampleCircle(center, radius, minimumDistance, modulation, random);
            data.AssignFrom(poisson);
            return data;
        }

        [Metadata("flt.library.collections.generators.discellipse", "PoissonDiscEllipse", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscEllipse(Vector2 center, [Default(0.1f)] Vector2 radius, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            Random random = new Random(seed);
            // Unlike the circle and rectangle variants, the ellipse sampler receives an extra
            // argument of 30.
            var poisson = PoissonDiscGenerator.SampleEllipse(center, radius, minimumDistance, 30, modulation, random);
            data.AssignFrom(poisson);
            return data;
        }

        [Metadata("flt.library.collections.generators.discrectangle", "PoissonDiscRectangle", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscRectangle(Vector2 center, [Default(0.1f)] Vector2 size, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            Random random = new Random(seed);
            // RectangleF X/Y in SharpDX are the left/top corner, so the centre is offset by half
            // the size.
            var poisson = PoissonDiscGenerator.SampleRectangle(new SharpDX.RectangleF(center.X - size.X * 0.5f, center.Y - size.Y * 0.5f, size.X, size.Y), minimumDistance, modulation, random);
            data.AssignFrom(poisson);
            return data;
        }
    }
}
