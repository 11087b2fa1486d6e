/*
 * Texture node instance with a single parameterless Evaluate call.
 */
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public interface ITextureNodeInstance : INodeInstance<ITextureNodeContainer>
    {
        void Evaluate();
    }
}
