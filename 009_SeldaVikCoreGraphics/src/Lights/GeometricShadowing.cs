/*
 * Lists the selectable geometric shadowing terms, from implicit through several Smith variants.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    /// <summary>
    /// Geometric shadowing
    /// </summary>
    public enum GeometricShadowing
    {
        Implicit,
        Neumann,
        CookTorrance,
        Kelemen,
        SmithBeckmann,
        SmithGGX,
        SmithSchlickGGX,
    }    
}
