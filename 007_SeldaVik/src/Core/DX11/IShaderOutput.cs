/*
 * Shader output contract: it is initialized with and linked to a shader node container, and
 * describes its signature as reflected parameter descriptions.
 */
using SeldaVik.Graph.Interface;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11
{
    public interface IShaderOutput
    {
        void Init(IShaderNodeContainer container);

        void Link(IShaderNodeContainer container);

        ParameterDescription[] Layout { get; }
    }
}
