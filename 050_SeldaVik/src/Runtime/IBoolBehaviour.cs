/*
 * Exposes a bool parameter's Press, Toggle or Bang behaviour and lets the caller change it.
 */
namespace SeldaVik.Runtime
{
    public interface IBoolBehaviour
    {
        BoolBehaviour Behaviour { get; }

        void SetBehaviour(BoolBehaviour behaviour);
    }
}
