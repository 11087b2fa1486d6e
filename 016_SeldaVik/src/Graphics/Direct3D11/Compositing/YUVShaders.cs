/*
 * Holds two pixel shaders from the YUV2RGB effect, PS_444 and PS_422, the second compiled with
 * USE_MASK set to 1. Each is paired with the device's full-screen-triangle vertex shader to form a
 * pipeline state. The private constructor forces callers through Create, which stores the device
 * and has it fill the attributed fields.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public sealed class YUVShaders : IDisposable
    {
        const string baseEffectPath = "/fx/converters/";

        Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_444", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps444 = null;

        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_422", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_422 = null;

        YUVShaders()
        {
        }

        /// <summary>
        /// Needs Create to have run, since both the device and ps444 come from it.
        /// </summary>
        public PipelineState GetPipelineState_444()
        {
            return PipelineState.VSPS(
                graphicsDevice.DefaultShaders.VS_FullScreenTriangle_Position_UV,
                ps444);
        }
        
        public PipelineState GetPipelineState_422()
        {
            return PipelineState.VSPS(
                graphicsDevice.DefaultShaders.VS_FullScreenTriangle_Position_UV,
                ps_422);
        }    
        
        public static YUVShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            YUVShaders result = new YUVShaders();
            result.graphicsDevice = graphicsDevice;

            // The device is assigned first so that the GetPipelineState methods can later read its
            // default shaders.
            graphicsDevice.InjectShaders(result);            
            return result;
        }

        public void Dispose()
        {
            // SafeDispose disposes a non-null shader and then sets the field to null.
            Utilities.SafeDispose(ref ps444);
            Utilities.SafeDispose(ref ps_422);
        }
    }
}
