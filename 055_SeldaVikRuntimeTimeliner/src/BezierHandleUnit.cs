/*
 * Declares four units; Undefined is zero, so unset fields default to it.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public enum BezierHandleUnit
    {
        Undefined = 0,
        Absolute,
        Relative,
        Normalized
    };
}
