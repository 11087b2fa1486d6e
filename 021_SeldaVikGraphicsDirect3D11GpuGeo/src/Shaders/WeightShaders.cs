/*
 * Holds two compute shaders from BlendWeights.fx, one for two-way and one for three-way blending,
 * hands them out through accessor methods and releases both on Dispose.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders
{
    public class WeightShaders : IDisposable 
    {
        /// <summary>
        /// The attribute gives the effect file path, the entry point name and the shader stage for
        /// this field.
        /// </summary>
        [ShaderDescriptor("/fx/modifiers/BlendWeights.fx", "CS_Index_TwoWay", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource twoWay;

        [ShaderDescriptor("/fx/modifiers/BlendWeights.fx", "CS_Index_ThreeWay", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource threeWay;

        public void Dispose()
        {
            Utilities.SafeDispose(ref twoWay);
            Utilities.SafeDispose(ref threeWay);
        }

        public ComputeShaderResource TwoWay() => twoWay;
        public ComputeShaderResource ThreeWay() => threeWay;
    }
}
