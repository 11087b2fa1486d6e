/*
 * Calls a WinForms Control's protected event methods directly to drive input without a message
 * loop. The tests check three things: keyboard and pointer collectors follow a window attached
 * after they were made; the focus dispatcher forwards moves only from the window that was pressed
 * last; and KeyConverter maps keys and modifiers.
 */
using System.Windows.Forms;
using SeldaVik.Core.Input;
using Xunit;

namespace SeldaVik.Tests.Input
{
    public class InputCollectorTests
    {
        /// <summary>
        /// Exposes OnMouseDown, OnMouseMove, OnKeyDown and OnKeyUp so the test can raise events;
        /// the 200 by 100 client size sets the range used for normalised pointer positions.
        /// </summary>
        private class Window : Control
        {
            public Window() { ClientSize = new System.Drawing.Size(200, 100); }
            public void Down(MouseButtons b, int x, int y) => OnMouseDown(new MouseEventArgs(b, 1, x, y, 0));
            public void Move(MouseButtons b, int x, int y) => OnMouseMove(new MouseEventArgs(b, 0, x, y, 0));
            public void Key(Keys k, bool down) { if (down) OnKeyDown(new KeyEventArgs(k)); else OnKeyUp(new KeyEventArgs(k)); }
        }

        [Fact]
        public void Collectors_follow_the_events_of_a_window_attached_after_them()
        {
            // As in the program: the collectors are made at start, the render window attaches later.
            var windows = new OutputWindowCollector();
            var keyboard = new KeyboardDeviceCollector(windows);
            var pointer = new PointerDeviceCollector(windows);
            var window = new Window();
            windows.AttachOutputWindow(new FlareControl(window));

            // Shift is a modifier bit combined with R, so the key reads as R and the modifiers
            // read as Shift.
            window.Key(Keys.R | Keys.Shift, true);
            Assert.True(keyboard.IsKeyDown(InputKey.R));
            Assert.Equal(ModifierKeys.Shift, keyboard.Modifiers);
            window.Key(Keys.R, false);
            Assert.False(keyboard.IsKeyDown(InputKey.R));

            window.Down(MouseButtons.Left, 150, 50);
            Assert.True(pointer.IsButtonDown(MouseButton.Left));
            // x 150 of 200 gives 150 / 200 * 2 - 1 = 0.5, and y 50 of 100 is the vertical centre,
            // 0.
            Assert.Equal(0.5f, pointer.NormalizedPosition.X, 3);
            Assert.Equal(0f, pointer.NormalizedPosition.Y, 3);
        }

        [Fact]
        public void Dispatcher_passes_on_only_the_window_last_pressed()
        {
            var windows = new OutputWindowCollector();
            var a = new Window();
            var b = new Window();
            windows.AttachOutputWindow(new FlareControl(a));
            var dispatcher = new FocusedControlEventDispatcher(windows);
            // b is attached after the dispatcher is made, and the asserts below show that its
            // events still reach the dispatcher.
            windows.AttachOutputWindow(new FlareControl(b));
            int moves = 0;
            dispatcher.MouseMove += (s, e) => moves++;

            a.Down(MouseButtons.Left, 1, 1);
            // This move is dropped because a was pressed last; only a's move counts.
            b.Move(MouseButtons.Left, 2, 2);
            a.Move(MouseButtons.Left, 2, 2);
            Assert.Equal(1, moves);
            Assert.Same(windows.AllControls[0], dispatcher.FocusedControl);

            b.Down(MouseButtons.Right, 1, 1);
            b.Move(MouseButtons.Right, 3, 3);
            Assert.Equal(2, moves);
            Assert.Same(windows.AllControls[1], dispatcher.FocusedControl);

            dispatcher.Dispose();
            // After Dispose the handler gets no more moves, even from the window that has focus.
            b.Move(MouseButtons.None, 4, 4);
            Assert.Equal(2, moves);
        }

        [Fact]
        public void Key_converter_maps_modifier_keys_and_drops_unknown_ones()
        {
            Assert.Equal(InputKey.Control, KeyConverter.GetInputKey(Keys.LControlKey));
            // The Alt bit is stripped, and Enter maps to Return.
            Assert.Equal(InputKey.Return, KeyConverter.GetInputKey(Keys.Enter | Keys.Alt));
            Assert.Equal(InputKey.None, KeyConverter.GetInputKey(Keys.OemQuestion));
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Alt, KeyConverter.GetModifierKeys(Keys.A | Keys.Control | Keys.Alt));
        }
    }
}
