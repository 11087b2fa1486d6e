using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A key press or release handed to a control, with the modifiers held at the time.
    /// </summary>
    public class KeyState
    {
        public KeyState(InputKey key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public InputKey Key { get; private set; }

        public ModifierKeys Modifiers { get; private set; }
    }
}
