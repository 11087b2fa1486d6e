/*
 * Builds a descriptor from a path and entry point, using the profile ShaderCompiler reports for
 * shader type T on the device and no defines, then delegates to ShaderFactory.GetShader.
 */
using FeralTic.DX11;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public static class ShaderFactoryExtensionMethods
    {       
        public static T GetShader<T>(this ShaderFactory shaderFactory, DxDevice device,
            string path,
            string entryPoint
            ) where T : class
        {
            ShaderDescriptor desc = new ShaderDescriptor(path,
                ShaderCompiler.GetShaderProfile<T>(device),
                entryPoint);

            return shaderFactory.GetShader<T>(device, desc);
        }
    }
}
