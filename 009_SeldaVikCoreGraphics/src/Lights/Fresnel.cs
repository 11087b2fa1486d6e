namespace SeldaVik.Core.Graphics.Lights
{
    /// <summary>
    /// Fresnel equation computation.
    /// </summary>
    public enum Fresnel
    {
        /// <summary>
        /// None turns the Fresnel term off.
        /// </summary>
        None,
        Schlick,
        CookTorrance
    }
}
