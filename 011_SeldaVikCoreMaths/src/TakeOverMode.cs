/*
 * Lists three take-over modes: immediate, pickup and scaling.
 */
namespace SeldaVik.Core.Maths
{
    public enum TakeOverMode
    {
        Immediate,
        Pickup,
        Scaling
    }
}
