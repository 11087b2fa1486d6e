/*
 * Reads and writes text on the clipboard, with SetText storing a string and GetText returning one.
 */
namespace SeldaVik.UIKit
{
    public interface IClipboardHandler
    {
        void SetText(string data);
        string GetText();
    }
}
