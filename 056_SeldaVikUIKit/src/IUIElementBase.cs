/*
 * Contract for every widget. It covers position and size, hit testing, drawing through
 * IFlareUIRenderer, mouse, wheel, focus and key callbacks, and a BoundsChanged event. Parent links
 * elements into a tree. eTextMask enumerates three text-mask choices: Any, Decimal and Integer.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IUIElementBase
    {
        IUIElementBase Parent { get; }

        string Name { get; }

        int X { get; }

        int Y { get; }

        int Width { get; }

        int Height { get; }

        void Draw(IFlareUIRenderer renderer);

        void Move(int x, int y);
        void Resize(int w, int h);
        /// <summary>
        /// Given a point, reports whether it falls on the element.
        /// </summary>
        bool CheckHit(int x, int y);

        void OnDoubleClick();
        void OnMouseDown(int x, int y, bool left, bool right);
        void OnMouseUp(int x, int y, bool left, bool right);
        void OnMouseMove(int x, int y, bool left, bool right);
        void OnMouseWheel(int delta);


        void OnFocus();
        void OnLostFocus();
        /// <summary>
        /// PreviewKeyDown is declared alongside KeyDown as a separate callback for the same
        /// KeyState argument.
        /// </summary>
        void PreviewKeyDown(KeyState args);
        void KeyDown(KeyState args);
        void KeyUp(KeyState args);

        object UserData { get; }

        event EventHandler BoundsChanged;
    }

    public enum eTextMask
    {
        Any, 
        Decimal,
        Integer
    }
}
