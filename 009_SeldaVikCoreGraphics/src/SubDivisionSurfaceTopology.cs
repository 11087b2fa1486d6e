/*
 * Chooses quad or triangle topology for subdivision surfaces.
 */
namespace SeldaVik.Core.Graphics
{
    public enum SubDivisionSurfaceTopology
    {
        Quad,
        Triangle
    }
}
