/*
 * Declares one parameterless Present operation for implementing types to provide.
 */
namespace SeldaVik.Core.Graphics
{
    public interface IPresentable
    {
        void Present();
    }
}
