using FeralTic.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Binds what fetch mode 0 reads into one effect instance: the geometry's vertex counter,
    /// which bounds the thread ids of a dispatch over every vertex.
    /// </summary>
    public class DefaultVertexBinder : IComputeVertexBinder
    {
        private readonly EffectInstance effect;

        public DefaultVertexBinder(EffectInstance effect)
        {
            this.effect = effect;
        }

        public void Bind(StructuredGeometry geometry)
        {
            effect.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Vertices.VertexCountBuffer.ShaderView);
        }
    }
}
