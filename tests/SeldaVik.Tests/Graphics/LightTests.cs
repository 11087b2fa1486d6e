/*
 * Checks that the camera fitted to a directional light's shadow is orthographic, looks along the
 * light and contains a box, and that a line segment's axis-angle matrix turns +Y onto the
 * segment's direction.
 */
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Maths;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class LightTests
    {
        [Fact]
        public void DirectionalShadowCameraSeesEveryCornerOfTheFittedBox()
        {
            var light = new Light { LightType = LightType.Directional, Orientation = Quaternion.RotationYawPitchRoll(0.7f, 0.9f, 0) };
            var box = new BoundingBox(new Vector3(-2, 0, 1), new Vector3(3, 1, 4));

            var camera = light.FitDirectionalLightCamera(box, 0.5f);

            Assert.True(camera.Orthographic);
            Assert.Equal(light.Direction, camera.Direction);
            foreach (var corner in box.GetCorners())
                Assert.Equal(ContainmentType.Contains, camera.Frustum.Contains(corner));
        }

        [Theory]
        [InlineData(1, 1, 0)]
        [InlineData(0, -2, 0)]
        public void SegmentAxisAngleTurnsUpOntoTheSegment(float x, float y, float z)
        {
            var end = new Vector3(x, y, z);
            var turned = Vector3.TransformNormal(Vector3.UnitY, new LineSegment3(Vector3.Zero, end).AxisAngleMatrix());

            // For end (0, −2, 0), +Y must come out as (0, −1, 0), within 1e-5.
            Assert.True(Vector3.Distance(Vector3.Normalize(end), turned) < 1e-5f);
        }
    }
}
