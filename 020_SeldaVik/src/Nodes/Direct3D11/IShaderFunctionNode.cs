/*
 * Lets a graph node be handed an existing shader function.
 */
using SeldaVik.Graphics.Direct3D11.Functional;

namespace SeldaVik.Nodes.Direct3D11
{
    public interface IShaderFunctionNode
    {
        void AttachFunction(IShaderFunction function);
    }
}
