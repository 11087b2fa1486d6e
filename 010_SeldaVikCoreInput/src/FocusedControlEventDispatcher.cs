/*
 * Hooks its own handlers onto each FlareControl of the collector: those present at construction,
 * and those announced later by OutputWindowAttached. It re-raises their events with the original
 * FlareControl as the sender. FocusedControl is the only shared state: the press handlers set it
 * before forwarding, and the other handlers compare their sender against it. Until the first press
 * it is null, so every move, release and wheel event is dropped.
 */
using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Listens to every output window of a collector and passes on the events of the focused
    /// one. A mouse press or key press in a window gives it the focus; moves, releases and wheel
    /// turns in other windows are dropped.
    /// </summary>
    public class FocusedControlEventDispatcher : IDisposable
    {
        private readonly OutputWindowCollector collector;

        public FocusedControlEventDispatcher(OutputWindowCollector collector)
        {
            this.collector = collector;
            foreach (var control in collector.AllControls)
                Attach(control);
            collector.OutputWindowAttached += Collector_OutputWindowAttached;
        }

        public FlareControl FocusedControl { get; private set; }

        public event EventHandler<MouseStateEventArgs> MouseDown;
        public event EventHandler<MouseStateEventArgs> MouseUp;
        public event EventHandler<MouseStateEventArgs> MouseMove;
        public event EventHandler<MouseWheelStateEventArgs> MouseWheel;
        public event EventHandler<KeyStateEventArgs> KeyDown;
        public event EventHandler<KeyStateEventArgs> KeyUp;

        /// <summary>
        /// This runs after the collector has added the control to AllControls, so Dispose later
        /// finds the control there too.
        /// </summary>
        private void Collector_OutputWindowAttached(object sender, FlareControl control)
        {
            Attach(control);
        }

        private void Attach(FlareControl control)
        {
            control.MouseDown += Control_MouseDown;
            control.MouseUp += Control_MouseUp;
            control.MouseMove += Control_MouseMove;
            control.MouseWheel += Control_MouseWheel;
            control.KeyDown += Control_KeyDown;
            control.KeyUp += Control_KeyUp;
        }

        private void Detach(FlareControl control)
        {
            control.MouseDown -= Control_MouseDown;
            control.MouseUp -= Control_MouseUp;
            control.MouseMove -= Control_MouseMove;
            control.MouseWheel -= Control_MouseWheel;
            control.KeyDown -= Control_KeyDown;
            control.KeyUp -= Control_KeyUp;
        }

        private void Control_MouseDown(object sender, MouseStateEventArgs e)
        {
            // The cast relies on the sender being a FlareControl, which holds because FlareControl
            // raises its events with itself as the sender.
            FocusedControl = (FlareControl)sender;
            MouseDown?.Invoke(sender, e);
        }

        private void Control_MouseUp(object sender, MouseStateEventArgs e)
        {
            // The comparison is by reference, so only events from the very FlareControl that took
            // focus pass.
            if (sender == FocusedControl)
                MouseUp?.Invoke(sender, e);
        }

        private void Control_MouseMove(object sender, MouseStateEventArgs e)
        {
            if (sender == FocusedControl)
                MouseMove?.Invoke(sender, e);
        }

        private void Control_MouseWheel(object sender, MouseWheelStateEventArgs e)
        {
            if (sender == FocusedControl)
                MouseWheel?.Invoke(sender, e);
        }

        private void Control_KeyDown(object sender, KeyStateEventArgs e)
        {
            // A key press moves focus too, so typing in another window takes focus away from the
            // window last clicked.
            FocusedControl = (FlareControl)sender;
            KeyDown?.Invoke(sender, e);
        }

        private void Control_KeyUp(object sender, KeyStateEventArgs e)
        {
            if (sender == FocusedControl)
                KeyUp?.Invoke(sender, e);
        }

        public void Dispose()
        {
            // Unhooks the attach event first, then Detach removes this dispatcher's handlers from
            // every control in AllControls; FocusedControl keeps its last value.
            collector.OutputWindowAttached -= Collector_OutputWindowAttached;
            foreach (var control in collector.AllControls)
                Detach(control);
        }
    }
}
