/*
 * Holds position and size, which the constructor sets and only Move and Resize change; each of
 * these raises BoundsChanged once. Bounds rebuilds a rectangle from these values on each read, and
 * CheckHit tests a point against the same values. Subclasses override Draw and whichever input
 * handlers they need.
 */
using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// What every control shares: its bounds in its parent's coordinates, hit testing and the
    /// input handlers, which do nothing unless a control overrides them. Mouse coordinates come
    /// in the parent's coordinates, like X and Y.
    /// </summary>
    public abstract class UIElementBase : IUIElementBase
    {
        protected UIElementBase(IUIElementBase parent, string name, int x, int y, int w, int h)
        {
            Parent = parent;
            Name = name;
            X = x;
            Y = y;
            Width = w;
            Height = h;
        }

        public IUIElementBase Parent { get; private set; }

        public string Name { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Free for the host to attach its own object to the control.
        /// </summary>
        public object UserData { get; set; }

        public event EventHandler BoundsChanged;

        public abstract void Draw(IFlareUIRenderer renderer);

        /// <summary>
        /// A new rectangle is built on each read, so it follows Move and Resize with nothing
        /// cached.
        /// </summary>
        protected SharpDX.RectangleF Bounds => new SharpDX.RectangleF(X, Y, Width, Height);

        public void Move(int x, int y)
        {
            X = x;
            Y = y;
            // Raised even when the new position equals the old one.
            BoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Resize(int w, int h)
        {
            Width = w;
            Height = h;
            BoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CheckHit(int x, int y)
        {
            // The left and top edges are inside and the right and bottom edges outside: with X 10
            // and Width 20, x 10 through 29 hit and 30 misses.
            return x >= X && x < X + Width && y >= Y && y < Y + Height;
        }

        public virtual void OnDoubleClick() { }
        public virtual void OnMouseDown(int x, int y, bool left, bool right) { }
        public virtual void OnMouseUp(int x, int y, bool left, bool right) { }
        public virtual void OnMouseMove(int x, int y, bool left, bool right) { }
        public virtual void OnMouseWheel(int delta) { }

        public virtual void OnFocus() { }
        public virtual void OnLostFocus() { }
        public virtual void PreviewKeyDown(KeyState args) { }
        public virtual void KeyDown(KeyState args) { }
        public virtual void KeyUp(KeyState args) { }
    }
}
