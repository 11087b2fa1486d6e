/*
 * Distinguishes data that stays constant from data that is animated.
 */
namespace SeldaVik.Core.Graphics.Geometry
{
    public enum AnimatedDataFrequency
    {
        Constant,        
        Animated
    }
}
