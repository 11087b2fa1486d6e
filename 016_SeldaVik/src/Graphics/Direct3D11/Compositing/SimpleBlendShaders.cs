/*
 * Shader collection holding one vertex shader and three arrays of blend pixel shaders, each array
 * taken from a different entry point of SimpleBlender.fx. GetPipelineState pairs the vertex shader
 * with the array entry chosen by blend mode and alpha fetch mode.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary> 단순 블렌딩 Shaders입니다. </summary>
    [ShaderCollection("Simple blends", SchaderCollectionStorage.Default)]
    public sealed class SimpleBlendShaders : IDisposable
    {
        const string basePath = "/fx/compositing/";
        const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle;
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader), ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_constant;
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader), ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_previous;
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader), ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        PixelShaderResource[] ps_standardblend_self;
        
        public VertexShaderResource VS_FullScreenTriangle => fullScreenTriangle;

        /// <summary>
        /// Previous and Self each pick their own array, and any other alpha fetch mode, such as
        /// Static, falls through to the constant array. The blend mode's integer value is used as
        /// the array index, so it must lie within the array's bounds.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            }
            else if (alphaFetchMode == AlphaFetchMode.Self)
            {
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            }
            else
            {
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
            }
        }

        /// <summary>
        /// SafeDisposeAll disposes every shader held in each array.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle);
            Utilities.SafeDisposeAll(ps_standardblend_constant);
            Utilities.SafeDisposeAll(ps_standardblend_previous);
            Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }
}
