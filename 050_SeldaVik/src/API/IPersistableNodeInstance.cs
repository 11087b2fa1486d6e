namespace SeldaVik.API
{
    /// <summary>
    /// A node whose state is saved as an object and given back to it as text when loaded.
    /// </summary>
    public interface IPersistableNodeInstance
    {
        /// <summary>
        /// True when the state is loaded after the node's container is assigned.
        /// </summary>
        bool PostAssign { get; }

        object PersistObject { get; }

        void LoadObject(string data);
    }
}
