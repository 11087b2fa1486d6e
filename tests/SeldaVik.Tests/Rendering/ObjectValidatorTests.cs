/*
 * Tests FrustumTestValidator. It takes a camera from DX11RenderSettings through SetGlobalSettings.
 * Each Validate call then tests an object's bounding box, under its world transform, against that
 * frustum and adds one to Passed or Failed.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.SpreadFlow.Direct3D11;
using SeldaVik.SpreadFlow.Direct3D11.Validators;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class ObjectValidatorTests
    {
        [Fact]
        public void TheFrustumTestPassesBoxesInFrontOfTheCameraAndCountsUntilReset()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                // Camera at the origin looking along +z with y up; the projection has a 90 degree
                // field of view, aspect 1, near 0.1 and far 100.
                var settings = new DX11RenderSettings();
                // The aspect is stored inverted: it halves the projected x, so the frustum is twice
                // as wide as the raw 90 degree one.
                settings.ApplyTransforms(Matrix.LookAtLH(Vector3.Zero, Vector3.UnitZ, Vector3.UnitY),
                    Matrix.PerspectiveFovLH(MathUtil.PiOverTwo, 1, 0.1f, 100), Matrix.Scaling(2, 1, 1), Matrix.Identity);
                var validator = new FrustumTestValidator();
                validator.SetGlobalSettings(settings);

                // A geometry with only a bounding box, a 2-unit cube about the origin.
                var geometry = new DX11NullGeometry(device) { BoundingBox = new BoundingBox(new Vector3(-1), new Vector3(1)) };
                var obj = new DX11ObjectRenderSettings { Geometry = geometry };

                obj.WorldTransform = Matrix.Translation(0, 0, 10);
                // At depth 10, straight ahead, the cube is inside.
                Assert.True(validator.Validate(obj));
                obj.WorldTransform = Matrix.Translation(0, 0, -10);
                // Behind the camera it fails.
                Assert.False(validator.Validate(obj));
                obj.WorldTransform = Matrix.Translation(30, 0, 20);
                // Worked numbers: at depth 20 the widened frustum reaches x = ±40, so a cube
                // spanning x 29 to 31 passes and one spanning 49 to 51 fails.
                Assert.True(validator.Validate(obj));
                obj.WorldTransform = Matrix.Translation(50, 0, 20);
                Assert.False(validator.Validate(obj));
                Assert.Equal(2, validator.Passed);
                Assert.Equal(2, validator.Failed);

                // Reset zeroes both counters.
                validator.Reset();
                Assert.Equal(0, validator.Passed + validator.Failed);

                // A rod along x, turned 45 degrees about y, runs diagonally through the view in
                // front of the camera.
                obj.Geometry = new DX11NullGeometry(device) { BoundingBox = new BoundingBox(new Vector3(-20, -0.5f, -0.5f), new Vector3(20, 0.5f, 0.5f)) };
                obj.WorldTransform = Matrix.RotationY(MathUtil.PiOverFour) * Matrix.Translation(0, 0, 5);
                // Rotated, the rod's ends land near x ±14 and z 5 ∓ 14, one of them behind the
                // camera, so a box that lies only partly inside still passes.
                Assert.True(validator.Validate(obj));
            }
        }
    }
}
