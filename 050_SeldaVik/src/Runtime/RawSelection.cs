/*
 * Keeps the current set of selected objects with the undo stack they belong to; each Select
 * replaces both, then raises SelectionChanged.
 */
using SeldaVik.Core;
using SeldaVik.Core.Commands;
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public class RawSelection
    {
        private UndoRedoStack undoStackSource;

        public IReadOnlyList<object> Selection
        {
            get => selection;
        }

        public UndoRedoStack UndoStackSource
        {
            get => undoStackSource;
        }

        public void Select(UndoRedoStack undoStackSource, IReadOnlyList<object> objects)
        {
            // A null stack becomes a new empty one, so UndoStackSource is non-null after any
            // Select.
            if(undoStackSource == null)
                undoStackSource = new UndoRedoStack();
            this.undoStackSource = undoStackSource;
            selection.Clear();
            selection.AddRange(objects);
            // Raised last, so handlers read the new list and stack.
            if(SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        public event EventHandler SelectionChanged;
        List<object> selection = new List<object>();

    }
}
