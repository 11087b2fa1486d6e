/*
 * Distinguishes left-handed from right-handed conventions.
 */
namespace SeldaVik.Core.Graphics
{
    public enum Handedness
    {
        Left,
        Right        
    }
}
