/*
 * Checks two random generators. The 1d float sequence stays within its width around the centre and
 * depends only on its seed. The 2d Poisson disc keeps every point inside the circle and at least
 * the minimum distance from every other point.
 */
using System.Linq;
using SeldaVik.Library.Collections.Generators;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Maths
{
    public class CollectionsGeneratorsTests
    {
        [Fact]
        public void RandomValuesStayInTheirWidthAndRepeatForASeed()
        {
            var node = new RandomGenerators1d();
            float[] first = node.FloatRandomGenerator(10f, 2f, 7, 100).ToArray();
            // Centre 10 with width 2 spans 9 to 11.
            Assert.All(first, v => Assert.InRange(v, 9f, 11f));
            Assert.Equal(first, new RandomGenerators1d().FloatRandomGenerator(10f, 2f, 7, 100).ToArray());
            Assert.NotEqual(first, new RandomGenerators1d().FloatRandomGenerator(10f, 2f, 8, 100).ToArray());
        }

        [Fact]
        public void PoissonDiscPointsKeepTheMinimumDistanceInsideTheCircle()
        {
            var points = new RandomGenerators2d().GenerateDiscCircle(Vector2.Zero, 1f, 0.2f, null, 3).ToArray();
            // Without this count floor, an empty or tiny result would pass the radius and distance
            // checks below.
            Assert.True(points.Length > 20);
            Assert.All(points, p => Assert.True(p.Length() <= 1f));
            for (int i = 0; i < points.Length; i++)
                for (int j = i + 1; j < points.Length; j++)
                    Assert.True(Vector2.Distance(points[i], points[j]) >= 0.2f);
        }
    }
}
