/*
 * Names depth-stencil state presets; with no explicit values, Disabled is zero and therefore the
 * enum's default value.
 */
namespace SeldaVik.Core.Graphics
{
    public enum DepthStencilStatePreset
    {
        Disabled,
        LessEqualReadWrite,
        LessEqualReadOnly,
        GreaterEqualReadWrite,
        GreaterEqualReadOnly,
        WriteOnly,
        LessEqualReadWriteStencilReplace,
        GreaterEqualReadWriteStencilReplace,
        NoDepthStencilNotEqual,
        NoDepthStencilEqual,
        EqualReadOnly,
        StencilReferenceValueReadOnlyNegatedZero,
    }
}
