/*
 * Holds the two-way and three-way index compute shaders from BlendWeights.fx, each field tagged
 * with its file, entry point and shader type. Create hands a fresh instance to the device's
 * InjectShaders before returning it.
 */
using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Shader used for weight buffer generation.
    /// </summary>
    public class WeightShaders : IDisposable
    {
        /// <summary>
        /// The getters return these same field references without copying, so shaders obtained from
        /// TwoWay or ThreeWay belong to this instance and go through SafeDispose here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref twoWay);
            SeldaVik.Core.Utilities.SafeDispose(ref threeWay);
        }

        public SharpDX.Direct3D11.ComputeShader TwoWay()
        { 
            return twoWay;
        }

        public SharpDX.Direct3D11.ComputeShader ThreeWay()
        {
            return threeWay;
        }

        public static WeightShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            var result = new WeightShaders();
            graphicsDevice.InjectShaders(result);
            return result;
        }

        [ShaderDescriptorAttribute("/fx/modifiers/BlendWeights.fx", "CS_Index_TwoWay", ShaderByteCodeType.ComputeShader)]
        SharpDX.Direct3D11.ComputeShader twoWay = null;
        [ShaderDescriptorAttribute("/fx/modifiers/BlendWeights.fx", "CS_Index_ThreeWay", ShaderByteCodeType.ComputeShader)]
        SharpDX.Direct3D11.ComputeShader threeWay = null;
    }
}
