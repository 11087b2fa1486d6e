namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// How a pushed transform meets the current one: Absolute replaces it; PostAbsolute applies
    /// the pushed transform first and the current one after it; PreAbsolute applies the current
    /// one first and the pushed one after it.
    /// </summary>
    public enum TransformMode
    {
        Absolute,
        PreAbsolute,
        PostAbsolute
    }
}
