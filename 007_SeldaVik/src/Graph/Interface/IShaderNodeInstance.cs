/*
 * Shader node calls to reset, collect, evaluate, and set data on a render context.
 */
using FeralTic.DX11;
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public interface IShaderNodeInstance : INodeInstance<IShaderNodeContainer>
    {
        void Reset();

        void Collect();

        void Evaluate();

        void SetData(RenderContext context);
    }
}
