using System;

namespace SeldaVik.Core.Commands
{
    public static class UndoRedoStackExtensionMethods
    {
        /// <summary>
        /// The returned action tracks the last value it set, so every call undoes back to the
        /// value set by the previous call.
        /// </summary>
        public static Action<T> CreateUndoableAction<T>(this UndoRedoStack undoRedoStack,
            T initialValue, Action<T> setValueAction, string description = "")
        {
            Action<T> action = new Action<T>((newValue) =>
            {
                // Copied on every call, so each undo restores the value set by the previous call.
                var oldValue = initialValue;
                initialValue = newValue;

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
