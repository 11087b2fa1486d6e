namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// indicates to engine what to do with the point lights for optimization.
    /// </summary>
    public enum PointLightOptimization
    {
        /// <summary>
        /// Point lights are not optimized.
        /// </summary>
        None,
        ClipRectangle,
        Tiled
    }
}
