using SeldaVik.Runtime;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Immutable. Each static property returns a new instance on every access, so compare Origin
    /// rather than references.
    /// </summary>
    public class CommandSource
    {
        private readonly CommandSourceOrigin origin;

        /// <summary>
        /// The origin of the change comand. Is it Network, Editor or Runtime?
        /// </summary>
        public CommandSourceOrigin Origin { get { return origin; } }

        /// <summary>
        /// Creates a new instance of a command source given the origin of the command.
        /// </summary>
        public CommandSource(CommandSourceOrigin origin)
        {
            this.origin = origin;
        }

        public static CommandSource FromFile
        {
            // A load from file maps to the Load origin.
            get { return new CommandSource(CommandSourceOrigin.Load); }
        }

        public static CommandSource Editor { get { return new CommandSource(CommandSourceOrigin.Editor); } }

        public static CommandSource Runtime { get { return new CommandSource(CommandSourceOrigin.Runtime); } }
        
        public static CommandSource Network { get { return new CommandSource(CommandSourceOrigin.Network); } }
    }
}
