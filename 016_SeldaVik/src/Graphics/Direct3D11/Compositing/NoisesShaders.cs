/*
 * Supplies pipeline states for the noise generators, pairing the shared full-screen-triangle
 * vertex shader with a pixel shader chosen by noise mode and output variant. Four arrays hold the
 * variants, one per entry point in the Noises effect: single channel, multi channel, gradient and
 * gradient alpha. Each array is read by the integer value of a Mode, so it must hold one shader
 * per Mode member in declaration order.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Noises", SchaderCollectionStorage.PreferShared)]
    public sealed class NoisesShaders : IDisposable
    {
        /// <summary>
        /// Member order decides each shader's array index; for example Worley is 3, so
        /// GetPipelineState(Mode.Worley) uses ps_multiChannel[3].
        /// </summary>
        public enum Mode
        {
            Perlin_1,
            Perlin_Iq,
            Billow,
            Worley,
            RidgedMulti,
            VoronoiFlat,
            VoronoiDistance
        }

        private const string baseEffectPath = "/fx/compositing/generators/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Not assigned in this class; the descriptor and the NOISE_MODE enum range attribute
        /// describe the shaders, one per Mode value.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        PixelShaderResource[] ps_singleChannel;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        PixelShaderResource[] ps_multiChannel;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_Gradient", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        PixelShaderResource[] ps_gradient;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_GradientAlpha", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        PixelShaderResource[] ps_gradientAlpha;

        /// <summary>
        /// A Mode value outside the enum's members gives an index past the array, and the lookup
        /// throws IndexOutOfRangeException.
        /// </summary>
        public PipelineState GetPipelineState_SingleChannel(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_singleChannel[(int)mode]);
        }

        public PipelineState GetPipelineState(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_multiChannel[(int)mode]);
        }

        public PipelineState GetPipelineState_Gradient(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gradient[(int)mode]);
        }

        public PipelineState GetPipelineState_GradientAlpha(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gradientAlpha[(int)mode]);
        }

        public NoisesShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Releases the shared triangle shaders back to the factory, then disposes each element of
        /// the four pixel shader arrays.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(ps_singleChannel);
            Utilities.SafeDisposeAll(ps_multiChannel);
            Utilities.SafeDisposeAll(ps_gradient);
            Utilities.SafeDisposeAll(ps_gradientAlpha);
        }
    }
}
