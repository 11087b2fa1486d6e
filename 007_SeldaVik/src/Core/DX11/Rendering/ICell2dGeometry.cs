/*
 * Updatable source of 2D cell geometry, exposed through a buffer container.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface ICell2dGeometry
    {
        void Update();

        ICell2dGeometryContainer Geometry { get; }
    }
}
