namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// An automaton node standing for an instance of the node type T, which it is handed before
    /// it is evaluated.
    /// </summary>
    public interface IProxyNodeInstance<T> : IAutomatonNodeInstance
    {
        T RealInstance { get; }

        void AssignInstance(T instance);
    }
}
