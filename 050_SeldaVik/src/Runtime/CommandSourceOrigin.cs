using System.Linq;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Tells where a command came from, so loading, editor, network and runtime changes can be
    /// handled apart.
    /// </summary>
    public enum CommandSourceOrigin
    {
        /// <summary>
        /// The command is applied when a patch is loaded from the disk.
        /// </summary>
        Load, 


        Editor, 

        Network, 


        Runtime
    }
}
