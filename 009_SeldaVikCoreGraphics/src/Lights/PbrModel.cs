/*
 * Selects the PBR model: specular, metallic or Disney.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum PbrModel
    {
        Specular,
        Metallic,
        Disney
    }
}
