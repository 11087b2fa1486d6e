/*
 * Declares a node instance, tied to the automaton container, that exposes a parameterless Evaluate
 * step.
 */
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public interface IAutomatonNodeInstance : INodeInstance<IAutomatonNodeContainer>
    {
        void Evaluate();
    }
}
