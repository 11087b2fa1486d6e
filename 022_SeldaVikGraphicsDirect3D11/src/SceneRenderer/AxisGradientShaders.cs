/*
 * Declares a shader collection made of one shared vertex shader and one pixel shader per axis.
 * Each is loaded from the file and entry point named in its attribute. GetPipeline pairs the
 * vertex shader with the pixel shader for the requested axis. BindingContext exposes the vertex
 * shader's binding context, which callers use when attaching geometry.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Axis gradients", SchaderCollectionStorage.PreferShared)]
    public class AxisGradientShaders : System.IDisposable
    {
        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        protected VertexShaderWithBindingContext vs;

        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_X", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_x;

        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_Y", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_y;

        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_Z", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_z;

        public GeometryBindingContext BindingContext => vs.BindingContext;

        /// <summary>
        /// Only X and Y are tested explicitly, so any other Axis value gets the Z pixel shader.
        /// </summary>
        public PipelineState GetPipeline(Axis axis)
        {
            if (axis== Axis.X)
            {
                return PipelineState.VSPS(vs.VertexShader, ps_x);
            }
            else if (axis== Axis.Y)
            {
                return PipelineState.VSPS(vs.VertexShader, ps_y);
            }
            else
            {
                return PipelineState.VSPS(vs.VertexShader, ps_z);
            }
        }

        /// <summary>
        /// Releases the pixel shader fields through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref ps_x);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_x);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_y);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_z);
        }
    }
}
