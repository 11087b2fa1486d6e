/*
 * Command that adds Undo to the Execute and CanExecute contract.
 */
namespace SeldaVik.Core
{
    public interface IUndoCommand : ICommand
    {
        void Undo();
    }
}
