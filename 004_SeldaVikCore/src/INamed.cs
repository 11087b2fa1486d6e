/*
 * Anything exposing a read-only string name.
 */
namespace SeldaVik.Core
{
    public interface INamed
    {
        string Name { get; }
    }
}
