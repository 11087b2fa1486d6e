/*
 * Exposes a spline generator and updates it from the parent and scene settings.
 */
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Rendering.Splines;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISplineGeometryObject
    {
        ISplineGenerator Splines { get; }

        void Update(IRenderObject parent, SceneGraphSettings settings);
    }
}
