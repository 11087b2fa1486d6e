/*
 * Tests fitting the camera to a bounding box and reading its orientation back as rotation angles.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class CameraTests
    {
        [Fact]
        public void FittedBoxCentreLiesStraightAheadInTheView()
        {
            var camera = new Camera();
            camera.SetOrientation(30, 20, 0);
            var box = new BoundingBox(new Vector3(1, 2, 3), new Vector3(3, 4, 5));

            camera.FitBoundingBox(box);

            // Box centre (2,3,4) moved into view space: x and y of 0 to three places put it on the
            // view axis, and z beyond the near plane puts it in front.
            var inView = Vector3.TransformCoordinate(new Vector3(2, 3, 4), camera.ViewMatrix);
            Assert.Equal(0f, inView.X, 3);
            Assert.Equal(0f, inView.Y, 3);
            Assert.True(inView.Z > camera.NearPlane);
            Assert.Equal(ContainmentType.Contains, camera.Frustum.Contains(new Vector3(2, 3, 4)));
        }

        [Fact]
        public void RotationLookingStraightDownPutsTheTurnIntoYaw()
        {
            var camera = new Camera();
            camera.SetOrientation(30, 90, 20);
            var rotation = camera.Rotation;
            var back = new Camera();
            // The angles are fed back in the order Y, X, Z; at 90 the roll is folded into the
            // other turn so Z reads about 0. A dot product of magnitude 1 accepts q and -q as the
            // same rotation.
            back.SetOrientation(rotation.Y, rotation.X, rotation.Z);
            Assert.Equal(0f, rotation.Z, 2);
            Assert.Equal(1f, System.Math.Abs(Quaternion.Dot(camera.Orientation, back.Orientation)), 3);
        }
    }
}
