
/*
 * Wraps a MeshSplineBuiderDescription value in a sealed reference type.
 */
namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    public sealed class MeshSplineBuiderDescriptionKey
    {
        public MeshSplineBuiderDescription Data;
    }
}
