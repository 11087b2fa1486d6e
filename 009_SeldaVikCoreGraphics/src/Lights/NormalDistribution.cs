namespace SeldaVik.Core.Graphics.Lights
{
    /// <summary>
    /// Normal Distribution Function
    /// </summary>
    public enum NormalDistribution
    {
        /// <summary>
        /// The distribution function used for specular light.
        /// </summary>
        GGX,
        BlinnPhong,
        Beckmann
    }
}
