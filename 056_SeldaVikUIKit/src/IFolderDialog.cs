/*
 * Folder picker that reports through a callback taking a success flag and a path string.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IFolderDialog
    {
        void ShowDialog(Action<bool, string> completed);
    }
}
