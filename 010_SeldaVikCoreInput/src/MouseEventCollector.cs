/*
 * Buffers mouse events from each window of the collector. Handlers added at construction and on
 * each later attachment append presses, releases and moves to separate lists and sum the wheel
 * deltas. The reader empties all four with Clear.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Gathers the mouse events of every output window, each kind in the order it came, until
    /// Clear starts over (once a frame, after they were read).
    /// </summary>
    public class MouseEventCollector
    {
        private readonly List<MouseStateEventArgs> mouseDowns = new List<MouseStateEventArgs>();
        private readonly List<MouseStateEventArgs> mouseUps = new List<MouseStateEventArgs>();
        private readonly List<MouseStateEventArgs> mouseMoves = new List<MouseStateEventArgs>();

        public MouseEventCollector(OutputWindowCollector windows)
        {
            foreach (var control in windows.AllControls)
                Attach(control);
            windows.OutputWindowAttached += (s, control) => Attach(control);
        }

        /// <summary>
        /// The lists are handed out directly, so a reader sees later additions, and Clear empties
        /// whatever the reader holds.
        /// </summary>
        public IReadOnlyList<MouseStateEventArgs> MouseDowns => mouseDowns;

        public IReadOnlyList<MouseStateEventArgs> MouseUps => mouseUps;

        public IReadOnlyList<MouseStateEventArgs> MouseMoves => mouseMoves;

        public int WheelDelta { get; private set; }

        public void Clear()
        {
            mouseDowns.Clear();
            mouseUps.Clear();
            mouseMoves.Clear();
            WheelDelta = 0;
        }

        private void Attach(FlareControl control)
        {
            control.MouseDown += (s, e) => mouseDowns.Add(e);
            control.MouseUp += (s, e) => mouseUps.Add(e);
            control.MouseMove += (s, e) => mouseMoves.Add(e);
            // Wheel turns are summed, not listed: two notches up and one down give 120 + 120 - 120
            // = 120.
            control.MouseWheel += (s, e) => WheelDelta += e.Delta;
        }
    }
}
