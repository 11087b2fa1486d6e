/*
 * Groups several undoable commands into one: Execute runs them first to last, Undo runs them last
 * to first, and CanExecute is true only when the group is non-empty and every member agrees.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Commands
{
    public class CompositeUndoCommand : IUndoCommand
    {
        private readonly IReadOnlyList<IUndoCommand> innerCommands;

        public CompositeUndoCommand(params IUndoCommand[] innerCommands)
        {
            if (innerCommands == null) throw new ArgumentNullException("innerCommands");

            // The params array is stored as it is, not copied, so later changes to a
            // caller-supplied array show through here.
            this.innerCommands = innerCommands;
        }

        public bool CanExecute
        {
            get
            {
                if (innerCommands.Count == 0)
                    return false;

                for (int i = 0; i < innerCommands.Count; i++)
                {
                    if (innerCommands[i].CanExecute == false)
                        return false;
                }

                return true;
            }
        }

        public void Execute()
        {
            // Execute does not consult CanExecute, and an exception from one member stops the loop
            // with the earlier members left executed.
            for (int i = 0; i < innerCommands.Count; i++)
            {
                innerCommands[i].Execute();
            }
        }

        public void Undo()
        {
            // undo in reverse order
            for (int i = innerCommands.Count - 1; i >= 0; i--)
            {
                innerCommands[i].Undo();
            }
        }
    }
}
