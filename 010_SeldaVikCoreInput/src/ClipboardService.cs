/*
 * Moves text and images between the program and the Windows Forms clipboard; an image arrives as a
 * raw pointer plus byte length and is decoded into a bitmap before being stored.
 */
using System.Drawing;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class ClipboardService : IClipboardService
    {
        public string GetText()
        {
            return System.Windows.Forms.Clipboard.GetText();
        }

        public void SetImage(System.IntPtr imageData, int length)
        {
            // Wraps the memory at imageData as a stream of length bytes so the Bitmap constructor
            // can decode it.
            using (var stream = new DataStream(imageData, length, canRead: true, canWrite: true))
            {
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    System.Windows.Forms.Clipboard.SetImage(bitmap);
                }
            }
        }

        public void SetText(string text)
        {
            System.Windows.Forms.Clipboard.SetText(text);
        }
    }
}
