/*
 * Hides the mouse cursor once, at construction, when PlayerConfiguration.HideCursor is set, and
 * logs an info message first.
 */
using SeldaVik.Core;
using SeldaVik.Core.Services;
using System.Windows.Forms;

namespace SeldaVik.Player.Composition.Services
{
    [ApplicationService("Hide cursor service")]
    public class HideCursorService
    {
        public HideCursorService(ILogger logger)
        {
            if (PlayerConfiguration.HideCursor)
            {
                logger.Log(NotificationSeverity.Info, "Hiding cursor");
                Cursor.Hide();
            }
        }
    }
}
