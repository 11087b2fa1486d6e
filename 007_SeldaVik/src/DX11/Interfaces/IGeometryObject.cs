/*
 * Geometry object updated from a parent and scene settings, with a read-only initial geometry and
 * a settable current geometry.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11.Resources;

using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.DX11.Interfaces
{
    public interface IGeometryObject
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        IDxGeometry InitialGeometry { get; }

        IDxGeometry Geometry { get; set; }
    }
}
