/*
 * Runs commands and records the undoable ones: only commands implementing IUndoCommand are pushed
 * on the undo stack, and others execute unrecorded. Executing a new undoable command clears the
 * redo stack, Undo moves the top command to the redo stack, and Redo re-executes it onto the undo
 * stack without clearing what remains.
 */
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Commands
{
    public class UndoRedoStack
    {

        public void ExecuteCommand(ICommand command)
        {
            ProcessCommand(command, true);
        }

        Stack<IUndoCommand> undostack = new Stack<IUndoCommand>();
        Stack<ICommand> redostack = new Stack<ICommand>();

        public int UndoStackSize => undostack.Count;
        public int RedoStackSize => redostack.Count;

        public IReadOnlyList<IUndoCommand> LastCommands => undostack.ToList();

        public void Undo()
        {
            if (undostack.Count > 0)
            {
                var undoCommand = undostack.Pop();
                undoCommand.Undo();
                redostack.Push(undoCommand);
            }
        }

        public void Redo()
        {
            if (redostack.Count > 0)
            {
                var toRedo = redostack.Pop();
                ProcessCommand(toRedo, false);
            }
        }

        /// <summary>
        /// A command whose CanExecute is false is skipped silently, which drops it entirely when it
        /// came from the redo stack. If Execute throws, the exception propagates before the redo
        /// stack is cleared or the command pushed.
        /// </summary>
        private void ProcessCommand(ICommand command, bool flushRedo)
        {
            if (command.CanExecute)
            {
                if (command is IUndoCommand)
                {
                    try
                    {
                        command.Execute();
                        if (flushRedo)
                        {
                            redostack.Clear();
                        }
                        undostack.Push(command as IUndoCommand);
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    command.Execute();
                }
            }
        }
    }
}
