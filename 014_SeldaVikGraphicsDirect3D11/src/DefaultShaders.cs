/*
 * Groups the base vertex and pixel shaders and pairs them into PipelineState objects. Each field
 * is tagged with a ShaderDescriptor that names a source file under the base paths, an entry point
 * and a shader stage. Nothing in the class assigns a field beyond its null initializer, so the
 * properties and pipeline methods are meant for an instance that has been passed through
 * graphicsDevice.InjectShaders, as Create does. Every Get method builds a new PipelineState on
 * each call. Methods with an out parameter also return the GeometryBindingContext held with the
 * chosen vertex shader, which the caller uses to bind geometry for that shader.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Shader mapping of Base (*.fx) shaders
    /// </summary>
    public sealed class DefaultShaders
    {
        /// <summary>
        /// The descriptors append a path that starts with a slash, so the combined string reads
        /// "/fx/base/VS//FullScreenTriangle.fx", with two slashes in the middle.
        /// </summary>
        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// The three FullScreenTriangle entry points come from one file and are kept as plain
        /// VertexShaderResource fields with no binding context. The position-plus-UV variant is the
        /// one the full-screen pipeline methods below use.
        /// </summary>
        [ShaderDescriptor(baseVS + "/FullScreenTriangle.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_Position_VS = null;
        public VertexShaderResource VS_FullScreenTriangle_Position { get { return fullScreenTriangle_Position_VS; } }

        [ShaderDescriptor(baseVS + "/FullScreenTriangle.fx", "VS_Position_UV", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_PositionUV_VS = null;
        public VertexShaderResource VS_FullScreenTriangle_Position_UV { get { return fullScreenTriangle_PositionUV_VS; } }

        [ShaderDescriptor(baseVS + "/FullScreenTriangle.fx", "VS_Position_UV_Transform", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_PositionUV_Transform_VS = null;
        public VertexShaderResource VS_FullScreenTriangle_Position_TransformUV { get { return fullScreenTriangle_PositionUV_Transform_VS; } }

        /// <summary>
        /// TransformCamera variants are VertexShaderWithBindingContext, which carry both a
        /// VertexShader and its BindingContext. These three have no public property and are reached
        /// only through the Get...PipelineState methods.
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPositionVS = null;
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_UV_VS = null;
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture_TransformUV", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_TransformUV_VS = null;

        /// <summary>
        /// Default color vertex shader 
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Color", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformColorVS = null;
        public VertexShaderWithBindingContext VS_Transform_Position_VertexColor { get { return transformColorVS; } }

        /// <summary>
        /// Default vertex texcoordshader 
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Color_Texture", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_Color_UV_VS = null;
        public VertexShaderWithBindingContext VS_Transform_Position_VertexColor_UV { get { return transformPosition_Color_UV_VS; } }


        /// <summary>
        /// PS_Constant is used only by GetSolidColorPipelineState, while the vertex-color variant
        /// below is exposed directly as a property.
        /// </summary>
        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_constant = null;
        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_vertex_constant_multiply = null;
        public PixelShaderResource PS_Constant_Vertex_Multiply { get { return ps_vertex_constant_multiply; } }

        [ShaderDescriptor(basePS + "/Textured.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_textured = null;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_textured_constant_multiply = null;

        /// <summary>
        /// This is the single pixel shader taken from TexturedPS_Load.fx.
        /// GetTexturedLoadPipelineState pairs it with the position-only vertex shader, not one that
        /// passes texture coordinates.
        /// </summary>
        [ShaderDescriptor(basePS + "/TexturedPS_Load.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_load_textured_constant_multiply = null;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_textured_vertex_constant_multiply = null;
        public PixelShaderResource PS_Textured_Vertex_Constant_Multiply { get { return ps_textured_vertex_constant_multiply; } }

        /// <summary>
        /// Initializes a very default graphics pipeline state, notice it is rebuild every call.
        /// </summary>
        /// <returns></returns>
        public PipelineState FullScreenTriangle_Texcoord_VSOnly()
        {
            // Only the vertex stage is filled, and the four nulls leave the other stages empty. No
            // pixel shader is set, so the caller must provide one or rely on vertex output alone.
            return new PipelineState(
                fullScreenTriangle_PositionUV_VS, null, null, null, null);
        }

        /// <summary>
        /// Gets the full screen triangle texture.
        /// </summary>
        /// <returns></returns>
        public PipelineState GetFullScreenTriangleTexture()
        {
            // Used by DrawFullScreenTexture. The position-plus-UV full-screen vertex shader feeds
            // the textured pixel shader.
            return PipelineState.VSPS(fullScreenTriangle_PositionUV_VS, ps_textured);
        }

        /// <summary>
        /// Gets the full screen triangle texture with a constant color modifier.
        /// </summary>
        /// <returns></returns>
        public PipelineState GetFullScreenTriangleTexture_Constant()
        {
            // Same vertex shader as GetFullScreenTriangleTexture, with the pixel shader that
            // multiplies by a constant. Used by DrawFullScreenTexture_ColorBuffer.
            return PipelineState.VSPS(fullScreenTriangle_PositionUV_VS, ps_textured_constant_multiply);
        }

        [ShaderDescriptor(baseVS + "/TransformCamera_Position.fx", "VS_Object", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_cubeMap_object_VS = null;
        [ShaderDescriptor(basePS + "/TextureCube.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_cubeMap = null;
        /// <summary>
        /// The binding context and the vertex shader are both taken from the same object-space
        /// cube-map field and paired with the TextureCube pixel shader.
        /// </summary>
        public PipelineState GetCubeMapObjectSpace(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_cubeMap_object_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_cubeMap_object_VS.VertexShader, ps_cubeMap);
        }

        /// <summary>
        /// Solid color needs only positions, so both the binding context and the vertex shader come
        /// from the position-only TransformCamera variant.
        /// </summary>
        public PipelineState GetSolidColorPipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPositionVS.BindingContext;
            return PipelineState.VSPS(transformPositionVS.VertexShader, ps_constant);
        }

        public PipelineState GetTexturedPipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_UV_VS.VertexShader, ps_textured_constant_multiply);
        }

        public PipelineState GetTexturedLoadPipelineState(out GeometryBindingContext bindingContext)
        {
            // The position-only binding context is returned here because the vertex shader is the
            // position-only variant.
            bindingContext = transformPositionVS.BindingContext;
            return PipelineState.VSPS(transformPositionVS.VertexShader, ps_load_textured_constant_multiply);
        }



        public PipelineState GetTexturedPipelineStateWithUvTransform(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPosition_UV_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_textured_constant_multiply);
        }

        /// <summary>
        /// Creates this collecion using the graphics device
        /// </summary>
        /// <param name="graphicsDevice"></param>
        public static DefaultShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            // A fresh collection is created and injected on every call, so each call loads its own
            // set of shaders.
            var ds = new DefaultShaders();
            graphicsDevice.InjectShaders(ds);
            return ds;
        }
    }
}
