/*
 * Declares a root node instance that is bound to a root container and run by Evaluate.
 */
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public interface IRootNodeInstance : INodeInstance<IRootNodeContainer>
    {
        void Evaluate();
    }
}
