using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Asks the system for what depends on it. GetDPIFunc gives the horizontal and vertical DPI
    /// of a window; a host may set its own.
    /// </summary>
    public static class OSManager
    {
        public static Func<IntPtr, SharpDX.Vector2> GetDPIFunc = handle =>
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(handle))
            {
                return new SharpDX.Vector2(graphics.DpiX, graphics.DpiY);
            }
        };
    }
}
