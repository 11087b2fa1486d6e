// Stand-in for SharpDX.DirectWrite (see README.md): only the types the program names; the
// factories hold nothing and text formats keep what they were made from; TextLayout.cs lays out
// text with GDI+ font metrics, as there is no DirectWrite here.
namespace SharpDX.DirectWrite
{
    public class Factory : SharpDX.DXGI.StandInObject { }

    public class Factory1 : Factory { }

    /// <summary>Hands DirectWrite the font files of a custom collection (nothing is asked of it here).</summary>
    public interface FontCollectionLoader { }

    /// <summary>A custom collection keeps the loader and key it was made from.</summary>
    public class FontCollection : SharpDX.DXGI.StandInObject
    {
        public FontCollection(Factory factory, FontCollectionLoader collectionLoader, DataPointer collectionKey)
        {
            CollectionLoader = collectionLoader;
            CollectionKey = collectionKey;
        }

        public FontCollectionLoader CollectionLoader { get; private set; }
        public DataPointer CollectionKey { get; private set; }
    }

    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Normal = 400, Medium = 500, SemiBold = 600, Bold = 700, ExtraBold = 800, Black = 900 }

    public enum FontStyle { Normal = 0, Oblique = 1, Italic = 2 }

    public enum FontStretch { Undefined = 0, UltraCondensed = 1, ExtraCondensed = 2, Condensed = 3, SemiCondensed = 4, Normal = 5, SemiExpanded = 6, Expanded = 7, ExtraExpanded = 8, UltraExpanded = 9 }

    public enum TextAlignment { Leading = 0, Trailing = 1, Center = 2, Justified = 3 }

    public enum ParagraphAlignment { Near = 0, Far = 1, Center = 2 }

    public enum WordWrapping { Wrap = 0, NoWrap = 1 }

    public class TextFormat : SharpDX.DXGI.StandInObject
    {
        public TextFormat(Factory factory, string fontFamilyName, float fontSize)
            : this(factory, fontFamilyName, FontWeight.Normal, FontStyle.Normal, FontStretch.Normal, fontSize)
        {
        }

        public TextFormat(Factory factory, string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
            : this(factory, fontFamilyName, null, fontWeight, fontStyle, fontStretch, fontSize)
        {
        }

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
        public TextAlignment TextAlignment { get; set; }
        public ParagraphAlignment ParagraphAlignment { get; set; }
        public WordWrapping WordWrapping { get; set; }
    }
}
