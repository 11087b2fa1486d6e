/*
 * Lists High first, so High is the zero default value.
 */
namespace SeldaVik.Runtime
{
    public enum UIQuality
    {
        High, 
        Low
    }
}
