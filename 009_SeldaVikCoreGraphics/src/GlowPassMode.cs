/*
 * Chooses default, forced or ignored handling of the glow pass.
 */
namespace SeldaVik.Core.Graphics
{
    public enum GlowPassMode
    {
        Default,
        Force,
        Ignore        
    }
}
