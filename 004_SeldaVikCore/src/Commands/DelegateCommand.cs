/*
 * Adapts plain delegates into commands: DelegateCommand calls one action, and DelegateUndoCommand
 * calls one action to execute and a second to undo. Neither holds other state, and both always
 * report CanExecute as true.
 */
using System;

namespace SeldaVik.Core.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeAction;

        public DelegateCommand(Action executeAction)
        {
            // Null is rejected here so Execute can invoke the stored delegate without a check.
            if (executeAction == null) throw new ArgumentNullException("executeAction");

            this.executeAction = executeAction;
        }

        public void Execute()
        {
            executeAction.Invoke();
        }

        public bool CanExecute { get { return true; } }
    }

    public class DelegateUndoCommand : IUndoCommand
    {
        private readonly Action executeAction;
        private readonly Action undoAction;

        public DelegateUndoCommand(Action executeAction, Action undoAction)
        {
            if (executeAction == null) throw new ArgumentNullException("executeAction");
            if (undoAction == null) throw new ArgumentNullException("undoAction");

            this.executeAction = executeAction;
            this.undoAction = undoAction;
        }

        public void Undo()
        {
            // Undo only calls the supplied action, so making it reverse executeAction is up to the
            // caller.
            undoAction.Invoke();
        }

        public void Execute()
        {
            executeAction.Invoke();
        }

        public bool CanExecute { get { return true; } }
    }
}
