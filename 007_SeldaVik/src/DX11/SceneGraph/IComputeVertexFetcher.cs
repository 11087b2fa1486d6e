/*
 * Vertex fetcher that supplies a shader macro, pre-processes structured geometry on a context, and
 * dispatches an effect over that geometry.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IComputeVertexFetcher
    {
        ShaderMacro Macro { get; }

        void PreProcess(RenderContext context,  StructuredGeometry geometry);

        void Dispatch(RenderContext context, EffectInstance effect, StructuredGeometry geometry);
    }
}
