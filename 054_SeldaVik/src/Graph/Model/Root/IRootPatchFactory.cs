using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model.Root
{
    /// <summary>
    /// Every call to Create is expected to build a root patch instance of its own.
    /// </summary>
    public interface IRootPatchFactory
    {
        /// <summary>
        /// Construct an instance of a root patch.
        /// </summary>
        /// <returns>A root patch instance.</returns>
        RootPatch Create();
    }
}
