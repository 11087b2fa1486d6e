/*
 * Clipboard implementation that keeps nothing: writes are ignored and every read returns an empty
 * string.
 */
using System;

namespace SeldaVik.Core.Input
{
    public class NullClipboardService : IClipboardService
    {
        public string GetText()
        {
            return string.Empty;
        }

        public void SetImage(IntPtr imageData, int length)
        {
        }

        public void SetText(string text)
        {
        }
    }
}
