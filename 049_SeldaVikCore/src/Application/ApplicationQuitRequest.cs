
namespace SeldaVik.Core.Application
{
    /// <summary>
    /// Asks the application to quit: its message loop ends and its windows close.
    /// </summary>
    public class ApplicationQuitRequest
    {
        public void RequestQuit()
        {
            System.Windows.Forms.Application.Exit();
        }
    }
}
