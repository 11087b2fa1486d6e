/*
 * Node that is assigned a library name, a reflected shader function and include code.
 */
using System;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Library
{
    public interface IShaderFunctionNode
    {
        void AssignFunction(String libraryname, FunctionReflection function, String includecode);
    }
}
