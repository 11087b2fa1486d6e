/*
 * Colour picker that reports its result through a callback taking a success flag and the chosen
 * Color4.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IColorDialog
    {
        void ShowDialog(Action<bool, SharpDX.Color4> completed);
    }
}
