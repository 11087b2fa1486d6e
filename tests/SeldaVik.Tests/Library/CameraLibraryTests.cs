/*
 * Checks camera construction and blending. A camera built from a pose in degrees reads the same
 * angles back. ControllableCamera applies its controllers again on every evaluation that is not a
 * reset. Lerp mixes two cameras by separate pose and lens amounts.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Library.Graphics.Scene;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Library
{
    public class CameraLibraryTests
    {
        [Fact]
        public void CameraFromPoseReadsBackItsPoseThroughTheDataOperators()
        {
            // AngleType.Degree makes the rotation input degrees, and OrientationVector gives it
            // back in degrees.
            var camera = new CameraLibrary().CameraFromPose(new Vector3(1, 2, -10), new Vector3(30, 45, 10), Vector4.Zero, AngleType.Degree);

            CameraUtils.OrientationVector(camera, out var orientation);
            Assert.Equal(30f, orientation.X, 3);
            Assert.Equal(45f, orientation.Y, 3);
            Assert.Equal(10f, orientation.Z, 3);
            // The view takes the camera's own position to the origin.
            Assert.True(Vector3.TransformCoordinate(camera.Position, camera.ViewMatrix).Length() < 1e-4f);
        }

        [Fact]
        public void ControllersAccumulateOverEvaluationsUntilReset()
        {
            var node = new ControllableCamera();
            var start = new Camera { Position = new Vector3(0, 0, -5) };
            // The null entry shows that missing controllers are skipped.
            var controllers = new Action<Camera>[]
            {
                ControllableCameraFunctions.MoveAxis(true, new Vector3(1, 0, 0), false, 2),
                null,
                ControllableCameraFunctions.ShiftOrientation(true, new Vector3(0, MathUtil.PiOverFour, 0)),
            };

            // A reset copies start and applies each controller once, giving x 2. The next call
            // applies them again: the move gives x 4, and two PI/4 yaws make 90 degrees.
            node.Controllable(start, true, controllers);
            var camera = node.Controllable(start, false, controllers);

            Assert.Equal(new Vector3(4, 0, -5), camera.Position);
            Assert.Equal(90f, camera.Rotation.Y, 3);
            // Start is copied on reset, never changed.
            Assert.Equal(new Vector3(0, 0, -5), start.Position);
            // A new reset starts again from the untouched start, so a single move of 2 gives x 2.
            Assert.Equal(new Vector3(2, 0, -5), node.Controllable(start, true, controllers).Position);
        }

        [Fact]
        public void LerpBlendsThePoseAndFallsBackToTheOtherInputWhenOneIsMissing()
        {
            var library = new CameraLibrary();
            var a = new Camera { Position = Vector3.Zero, FieldOfView = 40 };
            var b = new Camera { Position = new Vector3(10, 0, 0), FieldOfView = 90 };
            b.SetOrientation(90, 0, 0);
            a.SetCustomView(Matrix.Translation(5, 5, 5));

            var mid = library.Lerp(a, b, 0.5f, 0.5f);

            Assert.Equal(new Vector3(5, 0, 0), mid.Position);
            Assert.Equal(45f, mid.Rotation.Y, 3);
            Assert.Equal(40f, mid.FieldOfView);
            // a's custom view is not carried into the blend: the blended view still takes its own
            // position to the origin.
            Assert.True(Vector3.TransformCoordinate(mid.Position, mid.ViewMatrix).Length() < 1e-4f);
            // With one input null, Lerp returns the other camera object itself.
            Assert.Same(b, library.Lerp(null, b, 0.5f, 0.5f));
        }
    }
}
