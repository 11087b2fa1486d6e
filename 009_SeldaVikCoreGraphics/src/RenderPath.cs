/*
 * Selects forward, deferred, unlit or unlit wireframe rendering.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderPath
    {
        Forward,
        Deferred,
        Unlit,
        UnlitWireframe
    }
}
