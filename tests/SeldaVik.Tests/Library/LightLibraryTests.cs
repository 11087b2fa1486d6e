/*
 * Fits a directional light's shadow view and projection either to a bounding box or to a camera's
 * view-projection. It then projects every point that must be covered and checks that each one
 * lands inside the clip volume.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Library.Graphics.Lights;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Library
{
    public class LightLibraryTests
    {
        /// <summary>
        /// Transforms each point by view then projection, including the perspective divide, and
        /// requires x and y within -1..1 and z within 0..1, with a small tolerance for rounding.
        /// </summary>
        static void AssertInsideClipVolume(Vector3[] points, Matrix view, Matrix projection)
        {
            foreach (var p in points)
            {
                var clip = Vector3.TransformCoordinate(p, view * projection);
                Assert.InRange(clip.X, -1.0001f, 1.0001f);
                Assert.InRange(clip.Y, -1.0001f, 1.0001f);
                Assert.InRange(clip.Z, -0.0001f, 1.0001f);
            }
        }

        [Theory]
        [InlineData(0, -1, 0)]
        [InlineData(1, -1, 0.5f)]
        public void ShadowMapFittedToABoxSeesTheWholeCubeAroundItsLargestSide(float x, float y, float z)
        {
            var light = new DirectionalLight { Direction = new Vector3(x, y, z) };
            // The box is 10 by 2 by 4 with its centre at (0, 1, 1); its largest side of 10 gives
            // the cube from (-5, -4, -4) to (5, 6, 6) used below.
            var box = new BoundingBox(new Vector3(-5, 0, -1), new Vector3(5, 2, 3));

            ShadowMaps.DirectionalLightBoundingBox(light, box, 0.5f, out var view, out var projection);

            // A cube of side 10 around the box centre, with the view looking along the light.
            var cube = new BoundingBox(new Vector3(-5, -4, -4), new Vector3(5, 6, 6));
            AssertInsideClipVolume(cube.GetCorners(), view, projection);
            // The light direction, turned by the view, must become the view's forward +Z axis.
            var forward = Vector3.TransformNormal(Vector3.Normalize(light.Direction), view);
            Assert.Equal(1f, forward.Z, 4);
            // Inflate leaves a margin: no corner reaches the edge of the map.
            foreach (var c in cube.GetCorners())
            {
                var clip = Vector3.TransformCoordinate(c, view * projection);
                Assert.True(System.Math.Abs(clip.X) < 0.99f && System.Math.Abs(clip.Y) < 0.99f);
            }
        }

        [Fact]
        public void ShadowMapFittedToACameraSeesItsWholeFrustum()
        {
            var camera = new Camera { Position = new Vector3(0, 2, -10), NearPlane = 0.1f, FarPlane = 30, AspectRatio = 1.5f };
            var viewProjection = camera.ViewMatrix * camera.ProjectionMatrix;
            var light = new DirectionalLight { Direction = new Vector3(1, -2, 1) };

            ShadowMaps.DirectionalLightViewProjection(light, viewProjection, 0, out var view, out var projection);

            // All eight corners of the camera frustum, from near 0.1 to far 30, must project
            // inside the light's map.
            AssertInsideClipVolume(new BoundingFrustum(viewProjection).GetCorners(), view, projection);
        }
    }
}
