namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Implementors of this interface are capable of generically mapping pins, events, and links to object href which can be queried.
    /// </summary>
    public interface IPatchInstance
    {
        /// <summary>
        /// The patch this instance was built for.
        /// </summary>
        IPatch Patch { get; }

        void Initialize();
    }
}
