/*
 * Decides whether a transition is active for a given FiniteStateMachine.
 */
namespace SeldaVik.Core.StateMachine
{
    public interface ITransitionActivator
    {
        bool IsActive(FiniteStateMachine stateMachine);
    }
}
