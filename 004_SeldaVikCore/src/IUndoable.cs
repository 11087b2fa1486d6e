/*
 * Implementers accept an UndoRedoStack to attach to.
 */
namespace SeldaVik.Core
{
    using SeldaVik.Core.Commands;

    public interface IUndoable
    {
        void AttachStack(UndoRedoStack undoStack);
    }
}
