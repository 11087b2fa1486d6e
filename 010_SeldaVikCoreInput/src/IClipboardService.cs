/*
 * Contract for reading clipboard text and writing text or images.
 */
using System;

namespace SeldaVik.Core.Input
{
    public interface IClipboardService
    {
        string GetText();

        void SetText(string text);

        void SetImage(IntPtr imageData, int length);
    }
}
