/*
 * Declares one call that binds a given StructuredGeometry.
 */
namespace SeldaVik.DX11.SceneGraph
{
    using SeldaVik.Core.DX11.Rendering;

    public interface IComputeVertexBinder
    {
        void Bind(StructuredGeometry geometry);
    }
}
