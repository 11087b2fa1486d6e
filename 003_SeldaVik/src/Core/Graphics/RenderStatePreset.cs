/*
 * Names whole render-state presets; Default3d is zero and so the default.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderStatePreset
    {
        Default3d,
        Transparent3d,
        Default2d,
        Solid2d,
        AddAll,
        Default3dReadonly,
        NoCulling
    }
}
