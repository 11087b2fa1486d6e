/*
 * Immutable pairing of one input key with modifier keys, both fixed at construction.
 */
namespace SeldaVik.Core.Input
{
    public sealed class KeyboardShortcut
    {
        private readonly InputKey inputKey;

        private readonly ModifierKeys modifierKeys;

        public InputKey InputKey => inputKey;

        public ModifierKeys ModifierKey => modifierKeys;

        /// <summary>
        /// Values are stored exactly as given, with no validation or normalisation.
        /// </summary>
        public KeyboardShortcut(InputKey inputKey, ModifierKeys modifierKeys)
        {
            this.inputKey = inputKey;
            this.modifierKeys = modifierKeys;
        }
    }
}
