/*
 * Lists the allowed ray step counts, where each member's value is its count.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum VolumetricSettingsRayStepCount
    {
        _16 = 16,
        _32 = 32,
        _64 = 64,
        _96 = 96,
        _128 = 128,
        _256 = 256,
    }
}
