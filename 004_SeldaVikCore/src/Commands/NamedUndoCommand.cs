/*
 * Wraps an undoable command to attach a name, forwarding Execute, Undo and CanExecute unchanged to
 * the wrapped command.
 */
using System;

namespace SeldaVik.Core.Commands
{
    public class NamedUndoCommand : INamed, IUndoCommand
    {
        private readonly IUndoCommand innerCommand;
        private readonly string name;

        public string Name { get { return name; } }

        public NamedUndoCommand(IUndoCommand innerCommand, string name)
        {
            if (innerCommand == null) throw new ArgumentNullException("innerCommand");
            // Only null is rejected; an empty name is accepted.
            if (name == null) throw new ArgumentNullException("name");

            this.innerCommand = innerCommand;
            this.name = name;
        }

        public void Undo()
        {
            innerCommand.Undo();
        }

        public void Execute()
        {
            innerCommand.Execute();
        }

        /// <summary>
        /// Read from the inner command on each access, not cached.
        /// </summary>
        public bool CanExecute { get { return innerCommand.CanExecute; } }
    }
}
