using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// The modifier keys held with a key or mouse event; several may be set at once.
    /// </summary>
    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4
    }
}
