/*
 * Chooses one of four colour-alpha pixel-shader variants, or one of four masked variants, and
 * pairs it with the shared full-screen-triangle vertex shader. Two boolean flags map to an array
 * index from 0 to 3. Nothing in this class fills the arrays; attributes describe them, each with
 * two zero/one macros. Construction acquires the triangle shaders. Dispose releases them and
 * disposes every entry of both arrays.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Colorize alpha", SchaderCollectionStorage.Default)]
    public sealed class ColorizeAlphaShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/compositing/effects/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Two zero/one macros give four combinations. GetPipelineState reads indices 0 to 3, so
        /// this array needs at least four entries.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/ColorizeAlpha.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("APPLY_LUMINANCE_ALPHA", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("MULTIPLY_LUMINANCE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] pixelShaders;

        [ShaderDescriptor(baseEffectPath + @"/ColorizeAlpha.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        [ShaderBoolMacro("APPLY_LUMINANCE_ALPHA", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("MULTIPLY_LUMINANCE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] pixelShaders_mask;

        /// <summary>
        /// The index is applyAlpha × 2 + preGray. For example, both false gives 0, preGray alone
        /// gives 1, applyAlpha alone gives 2 and both give 3.
        /// </summary>
        public PipelineState GetPipelineState(bool preGray, bool applyAlpha)
        {
            int entry = 0;

            if (applyAlpha)
            {
                entry = 2;
            }

            if (preGray)
            {
                entry += 1;
            }

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShaders[entry]);
        }

        /// <summary>
        /// Uses the same index rule as GetPipelineState but reads the masked array, so the two
        /// methods must change together.
        /// </summary>
        public PipelineState GetPipelineStateMask(bool preGray, bool applyAlpha)
        {
            int entry = 0;

            if (applyAlpha)
            {
                entry = 2;
            }

            if (preGray)
            {
                entry += 1;
            }

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShaders_mask[entry]);
        }

        public ColorizeAlphaShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            // Release required shaders.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);

            // Dispose available PSOs.
            SeldaVik.Core.Utilities.SafeDisposeAll(this.pixelShaders);
            // SafeDisposeAll walks each array, so every variant is freed, not just the ones that
            // were selected.
            SeldaVik.Core.Utilities.SafeDisposeAll(this.pixelShaders_mask);
        }
    }
}
