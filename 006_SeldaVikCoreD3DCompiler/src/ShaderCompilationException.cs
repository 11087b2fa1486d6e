/*
 * Carries the compiler's message together with the descriptor of the shader that failed, so a
 * catcher can tell which shader broke.
 */
using SeldaVik.Core.Graphics;

using System;

namespace SeldaVik.Core.D3DCompiler
{
    public class ShaderCompilationException : Exception
    {
        public readonly ShaderDescriptor ShaderDescriptor;
        public ShaderCompilationException(ShaderDescriptor shaderDescriptor, string message) : base(message)
        {
            this.ShaderDescriptor = shaderDescriptor;
        }
    }
}
