/*
 * Lists four light map modes, two intensity-based and two pure additive.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum LightMapMode
    {
        IntensityMultiply,
        IntensityAdditive,
        PureAdditive,
        PureAdditiveDiffuse
    }
}
