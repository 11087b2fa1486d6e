/*
 * Selects the noise operation, and each value indexes iqNoiseVolumeShaders' compiled shader array.
 */
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public enum VolumeNoiseMode
    {
        Pass = 0,
        Absolute = 1,
        OverOrZero = 2,
        AbsoluteOverOrZero = 3,
        Min = 4,
        AbsoluteMin = 5,
    }
}
