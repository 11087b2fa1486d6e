// Stand-in for SharpDX.DirectWrite (see README.md): only the types and members the program
// calls. A text format keeps what it was made from; a text layout keeps its text, format and
// box, and measures the text with GDI+ (the format's family at its size in pixels), as there is
// no DirectWrite here.
using System;

namespace SharpDX.DirectWrite
{
    public class Factory : SharpDX.DXGI.StandInObject { }

    public enum FontWeight { Normal = 400 }

    public enum FontStyle { Normal = 0 }

    public enum FontStretch { Normal = 5 }

    public enum TextAlignment { Leading = 0, Trailing = 1, Center = 2, Justified = 3 }

    public enum ParagraphAlignment { Near = 0, Far = 1, Center = 2 }

    public class TextFormat : SharpDX.DXGI.StandInObject
    {
        public TextFormat(Factory factory, string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
        {
            FontFamilyName = fontFamilyName;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            FontStretch = fontStretch;
            FontSize = fontSize;
        }

        public string FontFamilyName { get; private set; }
        public FontWeight FontWeight { get; private set; }
        public FontStyle FontStyle { get; private set; }
        public FontStretch FontStretch { get; private set; }
        public float FontSize { get; private set; }
        public TextAlignment TextAlignment { get; set; }
        public ParagraphAlignment ParagraphAlignment { get; set; }
    }

    public struct TextMetrics
    {
        public float WidthIncludingTrailingWhitespace;
        public float Height;
    }

    public class TextLayout : SharpDX.DXGI.StandInObject
    {
        public TextLayout(Factory factory, string text, TextFormat textFormat, float maxWidth, float maxHeight)
        {
            Text = text;
            TextFormat = textFormat;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public string Text { get; private set; }
        public TextFormat TextFormat { get; private set; }
        public float MaxWidth { get; private set; }
        public float MaxHeight { get; private set; }

        public TextMetrics Metrics
        {
            get
            {
                using (var bitmap = new System.Drawing.Bitmap(1, 1))
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                using (var font = new System.Drawing.Font(TextFormat.FontFamilyName, TextFormat.FontSize, System.Drawing.GraphicsUnit.Pixel))
                using (var format = (System.Drawing.StringFormat)System.Drawing.StringFormat.GenericTypographic.Clone())
                {
                    format.FormatFlags |= System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
                    var size = graphics.MeasureString(Text, font, new System.Drawing.SizeF(MaxWidth, MaxHeight), format);
                    return new TextMetrics { WidthIncludingTrailingWhitespace = size.Width, Height = size.Height };
                }
            }
        }
    }
}
