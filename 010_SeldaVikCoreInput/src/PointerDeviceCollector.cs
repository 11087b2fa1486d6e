/*
 * Keeps one pointer state shared by all windows. Handlers added to each FlareControl update a
 * button set on press and release. Every press, release and move passes through Move, which stores
 * the pixel position and its viewport form. ValueMap.ScreenToViewport computes that form against
 * the size of the window that raised the event.
 */
using System.Collections.Generic;
using System.Drawing;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// The pointer state over every output window: where it last was, in pixels and in the
    /// window's -1..1 range (y up), the buttons held and the wheel turned so far.
    /// </summary>
    public class PointerDeviceCollector
    {
        private readonly HashSet<MouseButton> buttonsDown = new HashSet<MouseButton>();

        public PointerDeviceCollector(OutputWindowCollector windows)
        {
            foreach (var control in windows.AllControls)
                Attach(control);
            windows.OutputWindowAttached += (s, control) => Attach(control);
        }

        public System.Drawing.Point Position { get; private set; }

        public Vector2 NormalizedPosition { get; private set; }

        /// <summary>
        /// Nothing in this class resets this total, so it sums every wheel turn since construction.
        /// </summary>
        public int WheelDelta { get; private set; }

        public bool IsButtonDown(MouseButton button)
        {
            return buttonsDown.Contains(button);
        }

        private void Attach(FlareControl control)
        {
            control.MouseDown += (s, e) =>
            {
                // A press of an extra button arrives as MouseButton.None, which is then stored in
                // the set like any other button.
                buttonsDown.Add(e.Button);
                Move(control, e.Position);
            };
            control.MouseUp += (s, e) =>
            {
                buttonsDown.Remove(e.Button);
                Move(control, e.Position);
            };
            control.MouseMove += (s, e) => Move(control, e.Position);
            control.MouseWheel += (s, e) => WheelDelta += e.Delta;
        }

        private void Move(FlareControl control, System.Drawing.Point position)
        {
            Position = position;
            Size size = control.Size;
            var pixel = new Vector2(position.X, position.Y);
            var viewport = new SharpDX.RectangleF(0, 0, size.Width, size.Height);
            NormalizedPosition = ValueMap.ScreenToViewport(ref pixel, ref viewport);
        }
    }
}
