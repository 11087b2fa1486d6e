
/*
 * Declares a public class that has no members.
 */
namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    public class MeshSplineBuilder
    {
    }
}
