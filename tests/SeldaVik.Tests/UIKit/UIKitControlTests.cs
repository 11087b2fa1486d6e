/*
 * Drives UIKit controls with synthetic mouse and key input and checks the resulting values and
 * events. The covered controls are a slider group, a single slider, an integer-masked text field
 * and a file selector. In the mouse calls, the two flags after the coordinates are left and right
 * button states: true, false is a left press, and false, true is a right press. The Dialog stub
 * calls back at once with a fixed path, so the selector's result is visible right after
 * OnMouseDown.
 */
using System;
using SeldaVik.Core.Input;
using SeldaVik.UIKit;
using Xunit;

namespace SeldaVik.Tests.UIKit
{
    public class UIKitControlTests
    {
        [Fact]
        public void Slider_value_follows_a_drag_through_its_group()
        {
            // Two sliders side by side; the group sits at (10, 10) in its parent.
            var group = new SliderGroup(null, "group", 10, 10, 2, 1);
            // With the range −1..1 and the 100-pixel width implied by the assertions, the value is
            // −1 + 2·x/100 for an offset x into the slider.
            group.MinValue = -1f;
            Slider changed = null;
            group.ValueChanged += s => changed = s;

            var second = group.Controls[1];
            // second.X is relative to the group, and adding the group's x of 10 gives the slider's
            // absolute left edge.
            int left = 10 + second.X;
            // An offset of 25 gives −1 + 0.5 = −0.5. The press also selects this slider and raises
            // ValueChanged with it.
            group.OnMouseDown(left + 25, 15, true, false);
            Assert.Same(second, changed);
            Assert.Equal(-0.5f, second.Value, 3);

            // An offset of 75 gives −1 + 1.5 = 0.5.
            group.OnMouseMove(left + 75, 15, true, false);
            Assert.Equal(0.5f, second.Value, 3);

            // The press keeps the slider until the release, even past its end.
            group.OnMouseMove(left + 500, 15, true, false);
            // An offset of 500 would give 9, but the value is clamped to the maximum of 1.
            Assert.Equal(1f, second.Value, 3);
            // The first slider never received the press, so it keeps its start value of 0.
            Assert.Equal(0f, group.Controls[0].Value, 3);

            group.OnMouseUp(left + 500, 15, true, false);
            changed = null;
            // After the release, a move with the flag still set must not reach any slider.
            group.OnMouseMove(left, 15, true, false);
            Assert.Null(changed);
        }

        [Fact]
        public void Right_press_leaves_a_slider_alone()
        {
            // The slider starts at 0.25, so any change by the right press would show in Value.
            var slider = new Slider(null, "s", 0, 0, 0.25f);
            bool raised = false;
            slider.ValueChanged += s => raised = true;
            // x = 90 would move the value if this were a left press.
            slider.OnMouseDown(90, 5, false, true);
            slider.OnMouseMove(90, 5, false, true);
            Assert.False(raised);
            Assert.Equal(0.25f, slider.Value, 3);
        }

        [Fact]
        public void Text_field_keeps_what_its_mask_allows()
        {
            // With an integer mask, the key sequence yields "12". A is refused and 2 gives "12".
            // Decimal must be refused, or Back would leave "12.". NumPad7 gives "127" and Back
            // removes it again.
            var field = new TextField(null, "t", 0, 0, "1") { Mask = eTextMask.Integer };
            string submitted = null;
            field.ValueChanged += f => submitted = f.Text;
            field.KeyDown(new KeyState(InputKey.A, ModifierKeys.None));
            field.KeyDown(new KeyState(InputKey.D2, ModifierKeys.None));
            field.KeyDown(new KeyState(InputKey.Decimal, ModifierKeys.None));
            field.KeyDown(new KeyState(InputKey.NumPad7, ModifierKeys.None));
            field.KeyDown(new KeyState(InputKey.Back, ModifierKeys.None));
            // Editing keys alone raise nothing. Only Return submits the text.
            Assert.Null(submitted);
            field.KeyDown(new KeyState(InputKey.Return, ModifierKeys.None));
            Assert.Equal("12", submitted);
        }

        private class Dialog : IFileDialog
        {
            public bool Accept;
            /// <summary>
            /// Reports the Accept flag with a fixed path, synchronously.
            /// </summary>
            public void ShowDialog(Action<bool, string> completed) => completed(Accept, "/data/clip.mov");
        }

        [Fact]
        public void File_selector_takes_the_path_only_when_the_dialog_is_accepted()
        {
            var dialog = new Dialog();
            var selector = new FileSelector(null, "f", 0, 0, dialog);
            int changes = 0;
            selector.FileChanged += s => changes++;

            // With Accept false, Path stays "" and FileChanged is not raised.
            selector.OnMouseDown(5, 5, true, false);
            Assert.Equal(0, changes);
            Assert.Equal("", selector.Path);

            dialog.Accept = true;
            // Once accepted, the same click stores the path and raises FileChanged exactly once.
            selector.OnMouseDown(5, 5, true, false);
            Assert.Equal(1, changes);
            Assert.Equal("/data/clip.mov", selector.Path);
        }
    }
}
