/*
 * Names sampler presets by filter and address mode; with no explicit values, LinearWrap is zero
 * and thus the enum's default.
 */
namespace SeldaVik.Core.Graphics
{
    public enum SamplerStatePreset
    {
        LinearWrap,
        LinearClamp,
        LinearMirror,
        LinearBlackBorder,
        PointWrap,
        PointClamp,
        PointMirror,
        PointBlackBorder,
        AnisotropicWrap,
        AnisotropicClamp,
        AnisotropicMirror,
        AnisotropicBlackBorder,
        PointShadowSampler,
        PointComparisonShadowSampler,
    }
}
