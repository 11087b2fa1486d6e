using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A <see cref="SeldaVik.Core.Graphics.ShaderCollectionAttribute"/> instance for a box ray trace effect using a 3d density texture.
    /// </summary>
    [ShaderCollection("Density to volume", SchaderCollectionStorage.PreferShared)]
    public class DensityVolumeShaders : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        protected Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// The shaders vertex shader implement and geometry resources.
        /// </summary>
        [ShaderDescriptor("/fx/scene/misc/RaytraceDensityVolume.fx", "VS", ShaderByteCodeType.VertexShader)]
        protected VertexShaderWithBindingContext vs;

        /// <summary>
        /// The shader's pixel shader implemenent.
        /// </summary>
        [ShaderDescriptor("/fx/scene/misc/RaytraceDensityVolume.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps;

        /// <summary>
        /// The geometry binding context for the vertex shader.
        /// </summary>
        public GeometryBindingContext Context => vs.BindingContext;

        /// <inheritdoc/>
        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref ps);
        }

        /// <summary>
        /// Gets an initialized pipeline state.
        /// </summary>
        /// <returns>A new pipeline state feasible for this scene renderer.</returns>
        public PipelineState GetPipeline()
        {
            return PipelineState.VSPS(vs.VertexShader, ps);
        }
    }
}
