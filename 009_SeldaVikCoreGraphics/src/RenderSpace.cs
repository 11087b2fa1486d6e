/*
 * Selects default, projection, screen, or screen-with-aspect rendering space.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderSpace
    {
        Default,
        Projection,
        Screen,
        ScreenWithAspect,
    }
}
