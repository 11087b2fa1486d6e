/*
 * Supplies pipeline states for the wave pattern generator, pairing the shared full-screen-triangle
 * vertex shader with one pixel shader per pattern mode. Two arrays hold builds of the same PS
 * entry point, one plain and one compiled with APPLY_ALPHA defined to 1. Both are indexed by the
 * Mode's integer value, so they rely on one shader per Mode member in declaration order.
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
    [ShaderCollection("Waves", SchaderCollectionStorage.PreferShared)]
    public sealed class WaveShaders : IDisposable
    {
        /// <summary>
        /// Member order sets the array index; for example Spiral1 is 12, so
        /// GetPipelineState(Mode.Spiral1) reads ps[12] and the alpha variant reads ps_alpha[12].
        /// </summary>
        public enum Mode
        {
            Horizontal,
            Vertical,
            Circular,
            Square,
            HorizontalCenter,
            VerticalCenter,
            DiagonalWave,
            DiagonalWaveCenter,
            RGrid,
            RGridCenter,
            SquareGridCenter,
            RotateFlower,
            Spiral1,
            Spiral2,
            Triangle,
            Pentagon,
            Hexagon
        }

        private const string baseEffectPath = "/fx/compositing/generators/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/Waves.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("PATTERN_MODE", typeof(Mode))]
        PixelShaderResource[] ps;
        [ShaderDescriptor(baseEffectPath + "/Waves.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("PATTERN_MODE", typeof(Mode))]
        [ShaderMacro("APPLY_ALPHA", "1")]
        PixelShaderResource[] ps_alpha;

        public PipelineState GetPipelineState(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[(int)mode]);
        }
        public PipelineState GetPipelineStateAlpha(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_alpha[(int)mode]);
        }

        public WaveShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Releases the shared triangle shaders to the factory and disposes every element of both
        /// pattern arrays.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(ps);
            Utilities.SafeDisposeAll(ps_alpha);
        }
    }
}
