using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Interfaces
{
    /// <summary>
    /// Receives the node the automaton is attached to.
    /// </summary>
    public interface IPinFactoryHost
    {
        /// <summary>
        /// Called with the node that owns the pins this host creates.
        /// </summary>
        void SetNode(Node node);
    }
}
