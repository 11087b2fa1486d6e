/*
 * Compute geometry node updated from the parent and scene settings, exposing its structured
 * geometry.
 */
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IComputeGeometryObject
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        StructuredGeometry Geometry {get;}
    }
}
