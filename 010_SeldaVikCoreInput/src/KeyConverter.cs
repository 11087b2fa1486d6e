/*
 * Converts a Windows Forms Keys value, which packs a key code with Shift, Control and Alt flags,
 * into the program's types. GetModifierKeys reads only the flags, and GetInputKey reads only the
 * code.
 */
using System;
using System.Windows.Forms;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Turns Windows Forms key data into the program's InputKey and ModifierKeys.
    /// </summary>
    public static class KeyConverter
    {
        public static ModifierKeys GetModifierKeys(Keys keys)
        {
            ModifierKeys result = ModifierKeys.None;
            if ((keys & Keys.Shift) == Keys.Shift)
                result |= ModifierKeys.Shift;
            if ((keys & Keys.Control) == Keys.Control)
                result |= ModifierKeys.Control;
            if ((keys & Keys.Alt) == Keys.Alt)
                result |= ModifierKeys.Alt;
            return result;
        }

        /// <summary>
        /// Keys with no InputKey of their own give InputKey.None.
        /// </summary>
        public static InputKey GetInputKey(Keys keys)
        {
            // Masking with KeyCode strips the modifier flags; for example, Control|A gives 65,
            // which is InputKey.A.
            int code = (int)(keys & Keys.KeyCode);
            switch (keys & Keys.KeyCode)
            {
                // The left and right modifier keys fold into one generic Shift, Control or Alt;
                // Menu is the Windows Forms name for Alt.
                case Keys.ShiftKey:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return InputKey.Shift;
                case Keys.ControlKey:
                case Keys.LControlKey:
                case Keys.RControlKey:
                    return InputKey.Control;
                case Keys.Menu:
                case Keys.LMenu:
                case Keys.RMenu:
                    return InputKey.Alt;
            }
            return Enum.IsDefined(typeof(InputKey), code) ? (InputKey)code : InputKey.None;
        }
    }
}
