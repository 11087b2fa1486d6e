// Stand-in for SharpDX.DirectWrite (see README.md): only the types the program names; the
// factories hold nothing, and text formats and layouts keep what they were made from, as no text
// is laid out here.
namespace SharpDX.DirectWrite
{
    public class Factory : SharpDX.DXGI.StandInObject { }

    public class Factory1 : Factory { }

    public class FontCollection : SharpDX.DXGI.StandInObject { }

    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Normal = 400, Medium = 500, SemiBold = 600, Bold = 700, ExtraBold = 800, Black = 900 }

    public enum FontStyle { Normal = 0, Oblique = 1, Italic = 2 }

    public enum FontStretch { Undefined = 0, UltraCondensed = 1, ExtraCondensed = 2, Condensed = 3, SemiCondensed = 4, Normal = 5, SemiExpanded = 6, Expanded = 7, ExtraExpanded = 8, UltraExpanded = 9 }

    public enum TextAlignment { Leading = 0, Trailing = 1, Center = 2, Justified = 3 }

    public enum ParagraphAlignment { Near = 0, Far = 1, Center = 2 }

    public class TextFormat : SharpDX.DXGI.StandInObject
    {
        public TextFormat(Factory factory, string fontFamilyName, FontCollection fontCollection, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
        {
            FontFamilyName = fontFamilyName;
            FontCollection = fontCollection;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            FontStretch = fontStretch;
            FontSize = fontSize;
        }

        public string FontFamilyName { get; private set; }
        public FontCollection FontCollection { get; private set; }
        public FontWeight FontWeight { get; private set; }
        public FontStyle FontStyle { get; private set; }
        public FontStretch FontStretch { get; private set; }
        public float FontSize { get; private set; }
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
    }
}
