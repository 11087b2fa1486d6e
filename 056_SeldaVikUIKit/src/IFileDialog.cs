/*
 * File picker that reports its outcome through a callback taking a success flag and a path string.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IFileDialog
    {
        void ShowDialog(Action<bool, string>  completed);
    }
}
