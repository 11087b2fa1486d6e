namespace SeldaVik.Core.DX11
{
    using FeralTic.DX11;
    using SharpDX.Direct3D11;
    using System;

    /// <summary>
    /// Provides an EffectPass depending of the geometry and the resource.
    /// </summary>
    public interface IEffectPassSelector : IDisposable
    {
        /// <summary>
        /// The layout is returned through out because it has to match the pass's input signature
        /// for this geometry.
        /// </summary>
        EffectPass GetPass(IDxGeometry geometry, IDxShaderResource resource, out InputLayout geometryLayout);
    }
}
