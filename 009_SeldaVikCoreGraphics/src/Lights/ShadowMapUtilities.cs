namespace SeldaVik.Core.Graphics.Lights
{
    using SharpDX;

    /// <summary>
    /// Fits a directional light's orthographic shadow view and projection around a volume: the
    /// view looks along the light's direction, the projection just covers the volume's corners in
    /// light space, with inflate added on every side so casters just outside still reach the map.
    /// </summary>
    public static class ShadowMapUtilities
    {
        /// <summary>
        /// Fits around the cube of side extent centred on center.
        /// </summary>
        public static void FromBoundingBox(Vector3 direction, Vector3 center, float extent, float inflate, out Matrix view, out Matrix projection)
        {
            var half = new Vector3(extent * 0.5f);
            var box = new BoundingBox(center - half, center + half);
            Fit(direction, box.GetCorners(), inflate, out view, out projection);
        }

        /// <summary>
        /// Fits around the frustum of a camera's view-projection.
        /// </summary>
        public static void FromViewProjection(Vector3 direction, Matrix viewProjection, float inflate, out Matrix view, out Matrix projection)
        {
            Fit(direction, new BoundingFrustum(viewProjection).GetCorners(), inflate, out view, out projection);
        }

        /// <summary>
        /// A camera holding the orthographic shadow view and projection fitted around the frustum
        /// of a camera's view-projection (as FromViewProjection).
        /// </summary>
        public static Camera CreateOrthographicShadowCamera(Vector3 direction, Matrix viewProjection, float inflate)
        {
            return CreateCamera(direction, new BoundingFrustum(viewProjection).GetCorners(), inflate);
        }

        /// <summary>
        /// A camera holding the orthographic shadow view and projection fitted around a box.
        /// </summary>
        public static Camera CreateOrthographicShadowCamera(Vector3 direction, BoundingBox boundingBox, float inflate)
        {
            return CreateCamera(direction, boundingBox.GetCorners(), inflate);
        }

        static Camera CreateCamera(Vector3 direction, Vector3[] corners, float inflate)
        {
            Fit(direction, corners, inflate, out var view, out var projection);
            var bounds = LightSpaceBounds(corners, view, inflate);
            var camera = new Camera();
            camera.SetCustomView(view);
            camera.SetCustomProjection(projection, bounds.Minimum.Z, bounds.Maximum.Z);
            return camera;
        }

        static void Fit(Vector3 direction, Vector3[] corners, float inflate, out Matrix view, out Matrix projection)
        {
            var center = Vector3.Zero;
            foreach (var corner in corners)
                center += corner;
            center /= corners.Length;

            var forward = Vector3.Normalize(direction);
            // Any up that is not along the light will do; Z is taken when the light is vertical.
            var up = System.Math.Abs(Vector3.Dot(forward, Vector3.UnitY)) > 0.99f ? Vector3.UnitZ : Vector3.UnitY;
            view = Matrix.LookAtLH(center - forward, center, up);

            var bounds = LightSpaceBounds(corners, view, inflate);
            projection = Matrix.OrthoOffCenterLH(bounds.Minimum.X, bounds.Maximum.X, bounds.Minimum.Y, bounds.Maximum.Y, bounds.Minimum.Z, bounds.Maximum.Z);
        }

        /// <summary>
        /// The bounds of the corners in light space (after view), with inflate added on every side.
        /// </summary>
        internal static BoundingBox LightSpaceBounds(Vector3[] corners, Matrix view, float inflate)
        {
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);
            foreach (var corner in corners)
            {
                var p = Vector3.TransformCoordinate(corner, view);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new BoundingBox(min - new Vector3(inflate), max + new Vector3(inflate));
        }
    }
}
