/*
 * Declares a named shader function that exposes its graph part, reserved names and variables,
 * takes a ShaderFunctionContainer with reflection data, and prepares calls against a context and
 * binding host.
 */
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public interface IShaderFunction
    {
        string Name { get; }

        IShaderPart ShaderPart { get; }
        IReadOnlyList<string> ReservedVariableNames { get; }

        void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData);

        void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost);

        IReadOnlyList<string> Variables { get; }
    }
}
