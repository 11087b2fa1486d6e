/*
 * Command contract: an Execute action and a CanExecute flag.
 */
namespace SeldaVik.Core
{
    public interface ICommand
    {
        void Execute();

        bool CanExecute { get; }
    }
}
