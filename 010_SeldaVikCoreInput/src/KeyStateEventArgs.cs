/*
 * Carries one key press or release: the converted key and the modifier flags held with it.
 */
using System;

namespace SeldaVik.Core.Input
{
    public class KeyStateEventArgs : EventArgs
    {
        public KeyStateEventArgs(InputKey key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public InputKey Key { get; private set; }

        public ModifierKeys Modifiers { get; private set; }
    }
}
