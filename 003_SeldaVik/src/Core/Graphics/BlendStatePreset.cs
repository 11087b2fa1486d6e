/*
 * Names the blend-state presets; members have no explicit values, so each takes its declaration
 * position from zero.
 */
namespace SeldaVik.Core.Graphics
{
    public enum BlendStatePreset
    {
        NoBlending,
        Normal,
        Additive,
        PremultipliedAlpha,
        AdditiveAlpha,
        Multiply,
        TargetAlphaBlend,
        ConstantAlphaBlend,
        ReplaceAlpha,
        Keep,
        ReplaceColorKeepAlpha,
        AlphaToCoverage,
        AlphaBlendRGBA,
    }
}
