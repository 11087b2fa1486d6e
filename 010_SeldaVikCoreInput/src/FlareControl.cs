/*
 * Turns a Windows Forms control's input into the program's events. The constructor subscribes
 * private handlers to the control's mouse and key events. Each handler converts the Windows Forms
 * args into MouseStateEventArgs, MouseWheelStateEventArgs or KeyStateEventArgs, taking buttons
 * from GetButton and keys from KeyConverter. It then raises the matching public event with this
 * wrapper as the sender. Dispose removes the same six handlers, so the control's events no longer
 * reach this wrapper's subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Wraps a Windows Forms control the program draws into and raises its mouse and key events
    /// as the program's own event args. Dispose unhooks the control.
    /// </summary>
    public class FlareControl : IDisposable
    {
        private readonly Control control;

        public FlareControl(Control control)
        {
            this.control = control;
            control.MouseDown += Control_MouseDown;
            control.MouseUp += Control_MouseUp;
            control.MouseMove += Control_MouseMove;
            control.MouseWheel += Control_MouseWheel;
            control.KeyDown += Control_KeyDown;
            control.KeyUp += Control_KeyUp;
        }

        public Control Control => control;

        /// <summary>
        /// Reading Handle makes Windows Forms create the native window if the control has none yet.
        /// </summary>
        public IntPtr ControlHandle => control.Handle;

        /// <summary>
        /// This is the client area without borders; PointerDeviceCollector scales positions against
        /// it.
        /// </summary>
        public Size Size => control.ClientSize;

        public event EventHandler<MouseStateEventArgs> MouseDown;
        public event EventHandler<MouseStateEventArgs> MouseUp;
        public event EventHandler<MouseStateEventArgs> MouseMove;
        public event EventHandler<MouseWheelStateEventArgs> MouseWheel;
        public event EventHandler<KeyStateEventArgs> KeyDown;
        public event EventHandler<KeyStateEventArgs> KeyUp;

        /// <summary>
        /// Reduces a combined flag set to one button, ranking Left above Right above Middle.
        /// Left|Right gives Left and Right|Middle gives Right, while XButton1 or XButton2 alone
        /// give None.
        /// </summary>
        private static MouseButton GetButton(MouseButtons buttons)
        {
            if ((buttons & MouseButtons.Left) == MouseButtons.Left)
                return MouseButton.Left;
            if ((buttons & MouseButtons.Right) == MouseButtons.Right)
                return MouseButton.Right;
            if ((buttons & MouseButtons.Middle) == MouseButtons.Middle)
                return MouseButton.Middle;
            return MouseButton.None;
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            MouseDown?.Invoke(this, new MouseStateEventArgs(GetButton(e.Button), e.Location));
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            MouseUp?.Invoke(this, new MouseStateEventArgs(GetButton(e.Button), e.Location));
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            // During a move e.Button holds the buttons held down, None when none is.
            MouseMove?.Invoke(this, new MouseStateEventArgs(GetButton(e.Button), e.Location));
        }

        private void Control_MouseWheel(object sender, MouseEventArgs e)
        {
            // Delta passes through unchanged, so it keeps the Windows Forms sign and size.
            MouseWheel?.Invoke(this, new MouseWheelStateEventArgs(e.Delta));
        }

        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData holds the key code and the modifier flags together, and KeyConverter splits
            // them; for example, Ctrl+A gives key A with Control.
            KeyDown?.Invoke(this, new KeyStateEventArgs(KeyConverter.GetInputKey(e.KeyData), KeyConverter.GetModifierKeys(e.KeyData)));
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            KeyUp?.Invoke(this, new KeyStateEventArgs(KeyConverter.GetInputKey(e.KeyData), KeyConverter.GetModifierKeys(e.KeyData)));
        }

        public void Dispose()
        {
            control.MouseDown -= Control_MouseDown;
            control.MouseUp -= Control_MouseUp;
            control.MouseMove -= Control_MouseMove;
            control.MouseWheel -= Control_MouseWheel;
            control.KeyDown -= Control_KeyDown;
            control.KeyUp -= Control_KeyUp;
        }
    }
}
