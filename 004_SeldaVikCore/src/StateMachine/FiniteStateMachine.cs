namespace SeldaVik.Core.StateMachine
{
    /// <summary>
    /// The state machine that an <see cref="ITransitionActivator"/> is asked about.
    /// </summary>
    public class FiniteStateMachine
    {
    }
}
