/*
 * Flags combine with bitwise OR; for example, WindowsDesktop | UWP equals 5.
 */
using System;

namespace SeldaVik.Runtime
{
    [Flags]
    public enum PlatformTargets
    {
        None = 0,
        WindowsDesktop = 1,
        Android = 2,
        UWP = 4
    }
}
