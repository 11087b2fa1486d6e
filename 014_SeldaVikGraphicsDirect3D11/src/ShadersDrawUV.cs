/*
 * Collects shaders that draw UV coordinates or clip geometry against X or Y slices, and releases
 * them in Dispose. Create builds an instance and runs graphicsDevice.InjectShaders on it. Every
 * field starts null, so the Get methods rely on that call having filled them. Each Get method
 * returns a new PipelineState pairing one vertex shader with one pixel shader. It also returns,
 * through the out parameter, the binding context the caller uses to bind geometry.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Shader mapping of base UV (*.fx) shaders
    /// </summary>
    public sealed class ShadersDrawUV : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// The three vertex shaders come from two files. The TransformCamera variants are shared
        /// with DefaultShaders' sources, while UVObjectSpace is used only by the UV slice methods.
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_UV_VS = null;
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture_TransformUV", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_TransformUV_VS = null;
        [ShaderDescriptor(baseVS + "/UVObjectSpace.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_UVObjectSpace = null;

        /// <summary>
        /// Three entry points from DrawUVPS.fx, each used by one GetDrawUv method. All three pair
        /// with the TransformUV vertex shader.
        /// </summary>
        [ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_drawuv = null;

        [ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV_Alpha", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_drawuv_packedalpha = null;

        [ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV_ScreenSpace", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_drawuv_packedalpha_screen = null;

        /// <summary>
        /// Slice pixel shaders come in X and Y pairs from two files. The DrawUV pair is used by
        /// GetUVSliceX and GetUVSliceY, and the SolidColor pair by GetColorSliceX and
        /// GetColorSliceY.
        /// </summary>
        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_UV_SliceX", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_slicex = null;
        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_UV_SliceY", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_slicey = null;


        [ShaderDescriptor(basePS + "/SolidColor_SliceClip.fx", "PS_Color_SliceX", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_slicecolorx = null;
        [ShaderDescriptor(basePS + "/SolidColor_SliceClip.fx", "PS_Color_SliceY", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_slicecolory = null;

        /// <summary>
        /// The binding context returned here comes from transformPosition_UV_VS, while the vertex
        /// shader comes from transformPosition_TransformUV_VS.
        /// </summary>
        public PipelineState GetDrawUvPipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv);
        }
        public PipelineState GetDrawUvAlphaPipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv_packedalpha);
        }
        public PipelineState GetDrawUvAlpha_ScreenSpace_PipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv_packedalpha_screen);
        }

        /// <summary>
        /// The UV slice methods draw with the UVObjectSpace vertex shader but return the binding
        /// context of transformPosition_UV_VS.
        /// </summary>
        public PipelineState GetUVSliceX(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_slicex);
        }
        public PipelineState GetUVSliceY(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_slicey);
        }


        /// <summary>
        /// The color slice methods take both the binding context and the vertex shader from
        /// transformPosition_TransformUV_VS.
        /// </summary>
        public PipelineState GetColorSliceX(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_TransformUV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_slicecolorx);
        }
        public PipelineState GetColorSliceY(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_TransformUV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_slicecolory);
        }

        /// <summary>
        /// Creates this collecion using the graphics device
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <returns></returns>
        public static ShadersDrawUV Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Each call makes and injects a separate collection, and the caller owns it and must
            // call Dispose.
            var ds = new ShadersDrawUV();
            graphicsDevice.InjectShaders(ds);
            return ds;
        }

        /// <summary>
        /// Dispose all related shaders, when the collection will be destroyed.
        /// </summary>
        public void Dispose()
        {
            // Every pixel shader field is passed to SafeDispose, then the three vertex shader
            // fields. Passing by ref lets the helper act on the field itself and not on a copy of
            // the reference.
            Utilities.SafeDispose(ref ps_drawuv);
            Utilities.SafeDispose(ref ps_drawuv_packedalpha);
            Utilities.SafeDispose(ref ps_drawuv_packedalpha_screen);

            Utilities.SafeDispose(ref ps_slicecolorx);
            Utilities.SafeDispose(ref ps_slicecolory);

            Utilities.SafeDispose(ref ps_slicex);
            Utilities.SafeDispose(ref ps_slicey);

            Utilities.SafeDispose(ref transformPosition_TransformUV_VS);
            Utilities.SafeDispose(ref transformPosition_UVObjectSpace);
            Utilities.SafeDispose(ref transformPosition_UV_VS);
        }
    }
}
