/*
 * Tests PoissonCircleGenerator2d: its points stay inside the circle and keep the minimum distance,
 * the same seed gives the same points, and a property change raises RebuildRequested.
 */
using SeldaVik.Core.DX11.Rendering;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class PointGeneratorTests
    {
        [Fact]
        public void PoissonCircleKeepsItsPointsInsideAndApartAndRepeatsForTheSameSeed()
        {
            var generator = new PoissonCircleGenerator2d();
            generator.Properties.Center = new Vector2(2, 1);
            generator.Properties.Radius = 1;
            generator.Properties.MinDist = 0.2f;
            generator.Properties.Seed = 3;

            var points = generator.Generate();

            Assert.True(points.Count > 10);
            for (int i = 0; i < points.Count; i++)
            {
                // Radius 1 about the centre, with a small tolerance for rounding.
                Assert.True(Vector2.Distance(points[i], new Vector2(2, 1)) <= 1.0001f);
                for (int j = i + 1; j < points.Count; j++)
                    Assert.True(Vector2.Distance(points[i], points[j]) >= 0.2f);
            }
            // A second Generate with the same seed returns the same points in the same order.
            Assert.Equal(points, generator.Generate());
        }

        [Fact]
        public void ChangingASettingAsksForOneRebuildAndSettingTheSameValueNone()
        {
            var generator = new PoissonCircleGenerator2d();
            int rebuilds = 0;
            generator.RebuildRequested += (sender, args) => rebuilds++;

            generator.Properties.Seed = 7;
            // Setting the same value again raises nothing, so the count stays at 1.
            generator.Properties.Seed = 7;

            Assert.Equal(1, rebuilds);
        }
    }
}
