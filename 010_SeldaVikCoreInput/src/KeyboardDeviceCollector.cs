/*
 * Tracks keyboard state across windows through lambdas added to each FlareControl, both at
 * construction and on later attachment. A press adds its key to a set and a release removes it.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// The keyboard state over every output window: the keys held now and the modifiers of the
    /// last key event.
    /// </summary>
    public class KeyboardDeviceCollector
    {
        private readonly HashSet<InputKey> keysDown = new HashSet<InputKey>();

        public KeyboardDeviceCollector(OutputWindowCollector windows)
        {
            foreach (var control in windows.AllControls)
                Attach(control);
            // These lambdas are not removed anywhere in this class, so the collector keeps
            // listening for as long as the windows raise events.
            windows.OutputWindowAttached += (s, control) => Attach(control);
        }

        public ModifierKeys Modifiers { get; private set; }

        public IReadOnlyCollection<InputKey> KeysDown => keysDown;

        public bool IsKeyDown(InputKey key)
        {
            return keysDown.Contains(key);
        }

        private void Attach(FlareControl control)
        {
            control.KeyDown += (s, e) =>
            {
                // The set ignores repeats, so auto-repeated key downs keep one entry and a single
                // release clears it.
                keysDown.Add(e.Key);
                Modifiers = e.Modifiers;
            };
            control.KeyUp += (s, e) =>
            {
                keysDown.Remove(e.Key);
                Modifiers = e.Modifiers;
            };
        }
    }
}
