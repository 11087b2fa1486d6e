/*
 * Shader input contract: it is initialized with and attached to a shader node container, and
 * describes its signature as reflected parameter descriptions.
 */
using SeldaVik.Graph.Interface;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11
{
    public interface IShaderInput
    {
        void Init(IShaderNodeContainer container);

        void AttachNode(IShaderNodeContainer container);

        ParameterDescription[] Layout { get; }
    }
}
