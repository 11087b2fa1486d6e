/*
 * Extension methods that move a Camera by changing only its Position: forward along Direction,
 * sideways or up along axes rotated by Orientation, or back far enough for a bounding box to fit
 * in view.
 */
namespace SeldaVik.Core.Graphics
{
    using SharpDX;
    using System;
    using System.Linq;

    public static class CameraExtensionMethods
    {
        public static void MoveTowardsDirection(this Camera camera, float amount)
        {
            var tmp = camera.Direction;
            tmp *= amount;
            camera.Position += tmp;
        }

        public static void Strafe(this Camera camera, float amount)
        {
            var tmp = Vector3.Zero;
            tmp.X += amount;
            // Rotates the local X axis, scaled by amount, by the camera's Orientation, so the
            // sideways step follows the camera's current rotation.
            tmp = Vector3.Transform(tmp, camera.Orientation);
            camera.Position += tmp;
        }

        public static void MoveUpwards(this Camera camera, float amount)
        {
            var tmp = Vector3.Zero;
            tmp.Y += amount;
            tmp = Vector3.Transform(tmp, camera.Orientation);
            camera.Position += tmp;
        }

        public static void FitBoundingBox(this Camera camera, BoundingBox boundingBox)
        {
            var center = boundingBox.Center();

            // Radius of a sphere around the box, as the largest distance from the center to any of
            // its corners.
            var r = boundingBox
                .GetCorners()
                .Select(x => Vector3.Distance(x, boundingBox.Center()))
                .Max();

            var fov = new AngleSingle(camera.FieldOfView, AngleType.Degree);

            // Distance from the center is twice the radius over tan(fov/2); for example r = 1 and
            // a 90 degree FieldOfView gives tan(45°) = 1, so d = 2.
            var d = r * 2d / Math.Tan(fov.Radians / 2d);

            var dir = camera.Direction;

            var pos = boundingBox.Center();
            // Backs off from the center against the view direction; Direction itself is not
            // changed.
            pos -= dir * (float)d;

            camera.Position = pos;
        }
    }
}
