using System;

namespace SeldaVik.Core.Commands
{
    public static class UndoRedoStackExtensionMethods
    {
        /// <summary>
        /// The returned action captures initialValue once, so every call undoes back to that same
        /// value, not to the value set by the previous call.
        /// </summary>
        public static Action<T> CreateUndoableAction<T>(this UndoRedoStack undoRedoStack,
            T initialValue, Action<T> setValueAction, string description = "")
        {
            Action<T> action = new Action<T>((newValue) =>
            {
                // Copied on every call, so every undo restores the same captured initial value.
                var oldValue = initialValue;

                var command = new DelegateUndoCommand(() => { setValueAction(newValue); },
                    () => { setValueAction(oldValue); }).WithDescription(description);

                undoRedoStack.ExecuteCommand(command);
            });

            return action;
        }

        public static void ExecuteUndoAction<T>(this UndoRedoStack undoRedoStack,
            T newValue, T initialValue, Action<T> setValueAction, string description = "")
        {
            CreateUndoableAction(undoRedoStack, initialValue, setValueAction, description)(newValue);
        }
    }
}
