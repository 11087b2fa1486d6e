/*
 * Tests a reflected shader function and answers true or false.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public interface IShaderFunctionSignatureMatcher
    {
        bool Match(ShaderFunctionReflection functionReflection);
    }
}
