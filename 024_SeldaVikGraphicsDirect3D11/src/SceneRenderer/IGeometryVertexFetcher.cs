/*
 * Gives, for one set of renderer options, a geometry binding context and a vertex-fetch shader;
 * both calls take the same options type.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IGeometryVertexFetcher
    {
        GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions);
        VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions);
    }
}
