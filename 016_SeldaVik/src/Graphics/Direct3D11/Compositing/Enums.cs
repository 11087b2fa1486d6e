/*
 * Option enums shared by compositing effects, covering alpha sourcing, color and mask blending,
 * lookup and mask sources, mask channels, RGB shift control and the kind of effect command.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public enum AlphaFetchMode
    {
        Static,
        Previous,
        Self
    }

    public enum ColorBlendMode
    {
        /// <summary>
        /// Explicit numbers fix each blend mode's integer value, so reordering the members does not
        /// change what a stored or cast value means.
        /// </summary>
        Normal = 0,
        Additive = 1,
        Subtract = 2,
        Multiply = 3,
        Screen = 4,
        Darken = 5,
        Lighten = 6,
        Exclusion = 7,
        Overlay = 8
    }

    public enum EffectCommandType
    {
        ContextCommand,
        EffectUnit
    }
    
    public enum LookupMaskSourceMode
    {
        None,
        LookupOnly,
        MaskAlpha,
        MaskRed,
        LookupMaskAlpha,
        LookupMaskRed,
        LookupPacked
    }

    public enum MaskBlendMode
    {
        Blend,
        Add,
        Subtract,
        Multiply
    }

    public enum MaskBlendTextureOption
    {
        FirstOnly,
        SecondOnly,
        Mix
    }

    public enum MaskChannelOption
    {
        Red,
        Alpha,
        Luminance
    }

    public enum ShiftRGBControlMode
    {
        Disabled,
        SingleChannel,
        RGB,
        Luminance
    }
}
