// Stand-in for SharpDX.Desktop's RenderLoop (SharpDX.Windows, not served here; see README.md):
// plain Windows Forms. Runs the frame callback while the control lives, handling the window's
// messages between frames.
using System;
using System.Windows.Forms;

namespace SharpDX.Windows
{
    public static class RenderLoop
    {
        public delegate void RenderCallback();

        public static void Run(Control form, RenderCallback renderCallback, bool useApplicationDoEvents = false)
        {
            if (form == null) throw new ArgumentNullException(nameof(form));
            if (renderCallback == null) throw new ArgumentNullException(nameof(renderCallback));
            if (!form.Visible) form.Show();
            while (!form.IsDisposed)
            {
                Application.DoEvents();
                if (form.IsDisposed) break;
                renderCallback();
            }
        }
    }
}
