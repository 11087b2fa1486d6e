/*
 * Hands out native window handles and takes them back through ReleaseWindow.
 */
using System;

namespace SeldaVik.Core.Application
{
    public interface IWindowProvider
    {
        IntPtr AcquireWindow();
        void ReleaseWindow(IntPtr window);
    }
}
