/*
 * Read-only holder for what ReflectShader produces: the shader's constant buffers with their
 * variables and bind slots, and its other resource bindings.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    public class ShaderReflectionResult
    {
        public readonly IReadOnlyList<ShaderConstantBuffer> ConstantsBuffers;
        public readonly IReadOnlyList<ShaderResource> ShaderResources;

        public ShaderReflectionResult(IReadOnlyList<ShaderConstantBuffer> constantBuffers,IReadOnlyList<ShaderResource> shaderResources)
        {
            ConstantsBuffers = constantBuffers;
            ShaderResources = shaderResources;
        }
    }
}
