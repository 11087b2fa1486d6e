namespace SeldaVik.Core.Graphics
{
    using SharpDX;

    public static class PlaneAxisExtensionMethods
    {
        /// <summary>
        /// Places a point given in plane coordinates into the plane: XY keeps (x, y, 0), XZ gives
        /// (x, 0, y) and YZ gives (0, x, y).
        /// </summary>
        public static Vector3 RemapFromXY(this PlaneAxis axis, float x, float y)
        {
            switch (axis)
            {
                case PlaneAxis.XZ:
                    return new Vector3(x, 0, y);
                case PlaneAxis.YZ:
                    return new Vector3(0, x, y);
                default:
                    return new Vector3(x, y, 0);
            }
        }

        /// <summary>
        /// As RemapFromXY(x, y), with the elevation on the plane's normal axis.
        /// </summary>
        public static Vector3 RemapFromXY(this PlaneAxis axis, float x, float y, float elevation)
        {
            switch (axis)
            {
                case PlaneAxis.XZ:
                    return new Vector3(x, elevation, y);
                case PlaneAxis.YZ:
                    return new Vector3(elevation, x, y);
                default:
                    return new Vector3(x, y, elevation);
            }
        }
    }
}
