namespace SeldaVik.Core.Commands
{
    public static class UndoCommandExtensions
    {
        /// <summary>
        /// Wraps the command in a <see cref="NamedUndoCommand"/> carrying the description as its name.
        /// </summary>
        public static IUndoCommand WithDescription(this IUndoCommand command, string description)
        {
            return new NamedUndoCommand(command, description);
        }
    }
}
