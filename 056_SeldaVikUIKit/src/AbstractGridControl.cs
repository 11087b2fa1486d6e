/*
 * Builds a fixed grid of child controls and routes input to them. The constructor asks the
 * subclass for each control through CreateControl and sizes the grid around them. The mouse
 * handlers share the pressed and focused fields to pick a target. Wheel, double-click and keyboard
 * input go only to the focused control. Draw shifts the renderer to the grid's origin so the
 * children draw in grid coordinates.
 */
using System.Collections.Generic;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A grid of countx by county controls of one kind, made by CreateControl row by row and laid
    /// out side by side from the size of each. The controls live in the grid's coordinates: mouse
    /// input, given in the parent's, is moved into them and handed to the control under the
    /// press, which keeps it until the release.
    /// </summary>
    public abstract class AbstractGridControl<T> : UIElementBase where T : IUIElementBase
    {
        private const int Spacing = 2;

        protected List<T> controls = new List<T>();

        private IUIElementBase pressed;
        /// <summary>
        /// Changes only on mouse down, so pressing empty space inside the grid clears focus.
        /// </summary>
        private IUIElementBase focused;

        protected AbstractGridControl(IUIElementBase parent, string name, int x, int y, int countx, int county)
            : base(parent, name, x, y, 0, 0)
        {
            int width = 0;
            int cy = 0;
            for (int row = 0; row < county; row++)
            {
                int cx = 0;
                int rowHeight = 0;
                for (int col = 0; col < countx; col++)
                {
                    // CreateControl runs inside this base constructor, before the subclass
                    // constructor body has run. Indices are row-major: with countx 3, row 1 col 2
                    // is index 5.
                    T control = CreateControl(cx, cy, row * countx + col);
                    controls.Add(control);
                    cx += control.Width + Spacing;
                    rowHeight = System.Math.Max(rowHeight, control.Height);
                }
                // The spacing after the last column is dropped. For example, widths 30 and 40 take
                // cx from 0 to 32 to 74, giving a width of 72.
                width = System.Math.Max(width, cx - Spacing);
                cy += rowHeight + Spacing;
            }
            // With county 0, cy - Spacing would be -2, so the Max clamps the height to 0.
            Resize(width, System.Math.Max(0, cy - Spacing));
        }

        protected abstract T CreateControl(int x, int y, int index);

        public IReadOnlyList<T> Controls => controls;

        private IUIElementBase FindControl(int x, int y)
        {
            foreach (var control in controls)
            {
                // If controls overlap, the first one created wins.
                if (control.CheckHit(x, y))
                    return control;
            }
            return null;
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            // A press outside every control leaves pressed null.
            pressed = FindControl(x - X, y - Y);
            if (pressed != focused)
            {
                focused?.OnLostFocus();
                focused = pressed;
                focused?.OnFocus();
            }
            pressed?.OnMouseDown(x - X, y - Y, left, right);
        }

        public override void OnMouseMove(int x, int y, bool left, bool right)
        {
            // While a button is held, moves go to the pressed control even outside its bounds.
            var target = pressed ?? FindControl(x - X, y - Y);
            target?.OnMouseMove(x - X, y - Y, left, right);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            var target = pressed ?? FindControl(x - X, y - Y);
            // The capture is cleared before forwarding, so the next move hit-tests again.
            pressed = null;
            target?.OnMouseUp(x - X, y - Y, left, right);
        }

        public override void OnMouseWheel(int delta)
        {
            focused?.OnMouseWheel(delta);
        }

        public override void OnDoubleClick()
        {
            focused?.OnDoubleClick();
        }

        public override void PreviewKeyDown(KeyState args)
        {
            focused?.PreviewKeyDown(args);
        }

        public override void KeyDown(KeyState args)
        {
            focused?.KeyDown(args);
        }

        public override void KeyUp(KeyState args)
        {
            focused?.KeyUp(args);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            // Move and Restore must pair up so that siblings drawn after the grid are not shifted.
            renderer.Move(X, Y);
            foreach (var control in controls)
                control.Draw(renderer);
            renderer.Restore();
        }
    }
}
