/*
 * Holds the shaders for Flex fluid rendering and pairs them into pipeline states. The shader
 * fields are not assigned in this class. Each one carries a descriptor that names the effect file,
 * entry point and stage, and both vertex shaders differ only in the POSITION_FLOAT4 macro. A
 * shared full-screen triangle collection is acquired in the constructor for the depth blur pass.
 * Dispose releases that collection along with the shaders.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class FlexFluidRenderingShaders : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders fullTriShaders;

        #region NON CUSTOM Shaders

        /// <summary>
        /// Variant compiled with POSITION_FLOAT4 set to 0.
        /// </summary>
        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("POSITION_FLOAT4", "0")]
        private VertexShaderResource vertexShader;

        /// <summary>
        /// Same entry point compiled with POSITION_FLOAT4 set to 1.
        /// </summary>
        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("POSITION_FLOAT4", "1")]
        private VertexShaderResource vertexShader_float4;

        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "GS", ShaderByteCodeType.GeometryShader)]
        private GeometryShaderResource geometryShader;

        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource pixelShader;

        [ShaderDescriptor("/fx/algorithms/fluids/DepthBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource depthBlurShader;

        #endregion

        public FlexFluidRenderingShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // Requested with PreferShared storage and released in Dispose.
            this.fullTriShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
        }

        public void Dispose()
        {
            SafeDispose(ref vertexShader);
            SafeDispose(ref vertexShader_float4);
            SafeDispose(ref geometryShader);
            SafeDispose(ref pixelShader);
            SafeDispose(ref depthBlurShader);

            graphicsDevice.ShaderCollectionFactory.Release(this.fullTriShaders);
        }

        /// <summary>
        /// True returns the POSITION_FLOAT4=1 vertex shader. Both variants use the same geometry
        /// and pixel shaders.
        /// </summary>
        public PipelineState EllipsoidsPipelineState(bool float4)
        {
            if (float4)
            {
                return PipelineState.VS_GS_PS(vertexShader_float4, geometryShader, pixelShader);
            }

            return PipelineState.VS_GS_PS(vertexShader, geometryShader, pixelShader);
        }

        /// <summary>
        /// Pairs the shared full-screen triangle vertex shader, which outputs position and UV, with
        /// the depth blur pixel shader.
        /// </summary>
        public PipelineState DepthBlurPipelineState()
        {
            return PipelineState.VSPS(fullTriShaders.VS_FullScreenTriangle_Position_UV, depthBlurShader);
        }
    }
}
