/*
 * Holds arrays of normal-display shader variants, each built from one entry point under different
 * macro values. The vertex arrays span NORMAL_SPACE_MODE over NormalSpace, and the pixel arrays
 * cover NORMALIZE_ZERO_ONE in both states. GetPipelineState picks from the smooth arrays and
 * GetPipelineState_Float from the flat ones, indexing by the enum and the bool. The private
 * constructor leaves Create, which runs graphicsDevice.InjectShaders, as the way to obtain an
 * instance.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Shader mapping of base normal (*.fx) shaders
    /// </summary>
    public sealed class Shaders_Normals : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";


        /// <summary>
        /// Each array holds one compiled variant per NormalSpace value. The array is indexed by the
        /// value's hash code in the pipeline methods.
        /// </summary>
        [ShaderDescriptor(baseVS + "/PassNormals.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
        VertexShaderWithBindingContext[] vertexShaders = null;
        [ShaderDescriptor(baseVS + "/PassNormals.fx", "VS_Flat", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
        VertexShaderWithBindingContext[] vertexShaders_flat = null;

        /// <summary>
        /// Mode.Both yields two variants per entry point. The pipeline methods read index 0 when
        /// normalizing is off and index 1 when it is on.
        /// </summary>
        [ShaderDescriptor(basePS + "/PS_Normals.fx", "PS_Normal", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.Both)]
        PixelShaderResource[] pixelShaders = null;
        [ShaderDescriptor(basePS + "/PS_Normals.fx", "PS_Normal_Flat", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.Both)]
        PixelShaderResource[] pixelShaders_flat = null;

        /// <summary>
        /// Being private, this constructor cannot be called from outside the class, so callers go
        /// through Create.
        /// </summary>
        Shaders_Normals()
        {
        }

        /// <summary>
        /// Returns a PipelineState based on the NormalSpace enum which is translated into C++ macros used during creation.
        /// </summary>
        /// <param name="normalSpace"></param>
        /// <param name="normalizeZeroOne"></param>
        /// <param name="bindingContext"></param>
        /// <returns></returns>
        public PipelineState GetPipelineState(NormalSpace normalSpace, bool normalizeZeroOne, out GeometryBindingContext bindingContext)
        {
            // The NormalSpace hash code is the array index. A value whose hash falls outside the
            // array's length makes the indexing throw IndexOutOfRangeException.
            var vsIndex = normalSpace.GetHashCode();
            var psIndex = normalizeZeroOne ? 1 : 0;
            // The binding context and the vertex shader come from the same array element, so the
            // two always match.
            bindingContext = vertexShaders[vsIndex].BindingContext;
            return PipelineState.VSPS(vertexShaders[vsIndex].VertexShader, pixelShaders[psIndex]);
        }

        /// <summary>
        /// Identical indexing to GetPipelineState, but it reads the VS_Flat and PS_Normal_Flat
        /// arrays instead.
        /// </summary>
        public PipelineState GetPipelineState_Float(NormalSpace normalSpace, bool normalizeZeroOne, out GeometryBindingContext bindingContext)
        {
            var vsIndex = normalSpace.GetHashCode();
            var psIndex = normalizeZeroOne ? 1 : 0;
            bindingContext = vertexShaders_flat[vsIndex].BindingContext;
            return PipelineState.VSPS(vertexShaders_flat[vsIndex].VertexShader, pixelShaders_flat[psIndex]);
        }

        /// <summary>
        /// Is responsible for initialize the shader collection on the given graphics device
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <returns></returns>
        public static Shaders_Normals Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            var ds = new Shaders_Normals();
            graphicsDevice.InjectShaders(ds);
            return ds;
        }

        /// <summary>
        /// Unload this shader collection.
        /// </summary>
        public void Dispose()
        {
            // All four arrays are handed to SafeDisposeAll, smooth vertex and pixel variants
            // first, then the flat ones.
            Utilities.SafeDisposeAll(vertexShaders);
            Utilities.SafeDisposeAll(pixelShaders);

            Utilities.SafeDisposeAll(vertexShaders_flat);
            Utilities.SafeDisposeAll(pixelShaders_flat);
        }

    }
}
